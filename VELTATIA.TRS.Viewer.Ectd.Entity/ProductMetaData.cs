/*
 * Product metadata group whose three setters keep the typed fields and the base MetaDataList
 * entries "product-name", "dosageform" and "manufacturer" in step, while the getters turn null
 * into empty. Excipient metadata is held in a separate list that AddExcipient appends to.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class ProductMetaData : MetaDataGroup
    {
        private string _product;
        private string _dosageForm;
        private string _manufacturer;

        public ProductMetaData()
        {
            ExcipientMDList = new List<ExcipientMetaData>();
        }

        /// <summary>
        /// Values go through the setters, so MetaDataList receives the same entries.
        /// </summary>
        public ProductMetaData(string product, string dosageForm, string manufacturer)
        {
            Product = product;
            DosageForm = dosageForm;
            Manufacturer = manufacturer;
            ExcipientMDList = new List<ExcipientMetaData>();
        }

        /// <summary>
        /// Stores the caller's list itself, so AddExcipient appends to that same list; passing null
        /// makes AddExcipient throw NullReferenceException.
        /// </summary>
        public ProductMetaData(string product, string dosageForm, string manufacturer, List<ExcipientMetaData> excipients)
        {
            Product = product;
            DosageForm = dosageForm;
            Manufacturer = manufacturer;
            ExcipientMDList = excipients;
        }

        [DataMember]
        public string Product
        {
            // The getter returns empty for null, but the setter stores the raw value, null
            // included, in MetaDataList; the other two properties behave the same way.
            get { return _product == null ? string.Empty : _product; }
            set
            {
                _product = value;
                MetaDataList["product-name"] = value;
            }
        }

        [DataMember]
        public string DosageForm
        {
            get { return _dosageForm == null ? string.Empty : _dosageForm; }
            set
            {
                _dosageForm = value;
                MetaDataList["dosageform"] = value;
            }
        }

        [DataMember]
        public string Manufacturer
        {
            get { return _manufacturer == null ? string.Empty : _manufacturer; }
            set
            {
                _manufacturer = value;
                MetaDataList["manufacturer"] = value;
            }
        }

        [DataMember]
        public List<ExcipientMetaData> ExcipientMDList { get; set; }

        public void AddExcipient(ExcipientMetaData excipient)
        {
            ExcipientMDList.Add(excipient);
        }
    }
}
