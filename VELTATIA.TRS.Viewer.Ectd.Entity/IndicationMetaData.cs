/*
 * Metadata group for one indication, which keeps the value both in a field and in MetaDataList
 * under the key indication.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class IndicationMetaData :MetaDataGroup
    {
        public IndicationMetaData(){}

        public IndicationMetaData(string indication)
        {
            Indication = indication;
        } 

        private string _indicatin;
        [DataMember]
        public string Indication
        {
            // Writes the dictionary directly, not through SetValue, so null and empty values are
            // stored too.
            set { this._indicatin = value; MetaDataList["indication"] = value; }  
            get { return _indicatin; }
        }


    }
}
