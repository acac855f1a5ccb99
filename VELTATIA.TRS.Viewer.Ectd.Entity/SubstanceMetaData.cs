/*
 * A metadata group for one substance and manufacturer. Each setter also writes its value into the
 * base MetaDataList under "substance" or "manufacturer", so both views stay in step, and the
 * two-argument constructor goes through those setters.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    using System.Runtime.Serialization;

    [DataContract(IsReference = true)]
    public class SubstanceMetaData : MetaDataGroup
    {
        private string _substance;
        [DataMember]
        public string Substance
        {
            get => _substance;
            set { _substance = value; this.MetaDataList["substance"] = value; }
        }

        /// <summary>
        /// DataMember sits on this field, not on the property, so deserialisation sets the field
        /// directly and skips the MetaDataList write.
        /// </summary>
        [DataMember]
        private string _manufacturer;
        public string Manufacturer
        {
            get => _manufacturer;
            set { this._manufacturer = value; this.MetaDataList["manufacturer"] = value; }
        }

        public SubstanceMetaData()
        {
        }

        public SubstanceMetaData(string substance, string manufacturer)
        {
            this.Substance = substance;
            this.Manufacturer = manufacturer;
        }
    }
}
