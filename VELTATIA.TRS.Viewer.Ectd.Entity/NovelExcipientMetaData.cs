/*
 * Metadata group for a novel excipient; its setter copies the value into the base MetaDataList
 * under "novel-excipient", keeping that generic list in step with the typed property.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class NovelExcipientMetaData : MetaDataGroup
    {
        private string _novelExcipient;

        public NovelExcipientMetaData()
        {
        }

        /// <summary>
        /// Assigns through the setter, so the list entry is written as well.
        /// </summary>
        public NovelExcipientMetaData(string novelExcipient, string leafID = "")
        {
            NovelExcipient = novelExcipient;
        }

        [DataMember]
        public string NovelExcipient
        {
            get { return _novelExcipient; }
            set
            {
                _novelExcipient = value;
                MetaDataList["novel-excipient"] = value;
            }
        }
    }
}
