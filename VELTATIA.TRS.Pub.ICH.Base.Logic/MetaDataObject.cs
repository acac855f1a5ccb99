using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;

namespace VELTATIA.TRS.Pub.ICH.Base.Logic
{
    /// <summary>
    /// One ICH metadata item of a publication as shown and edited: name, value, id, and the keys
    /// of the metadata entry it belongs to and of that entry's parent.
    /// </summary>
    public class MetaDataObject : MetaDataObjectBase
    {
        public MetaDataObject()
        {
        }

        /// <summary>
        /// Takes name, id and entry keys from the item; a null item leaves them empty (the caller
        /// fills the value and, where it knows them, the keys).
        /// </summary>
        public MetaDataObject(IPublicationMetaData metaData)
        {
            if (metaData == null)
                return;
            Name = metaData.Name;
            ID = metaData.ID.ToString();
            var entry = metaData.MetaDataEntry;
            if (entry != null)
            {
                EntryKey = entry.ID.ToString();
                ParentEntryKey = entry.DataModel.Parententrykey.ToString();
            }
        }

        public string EntryKey { get; set; }

        public string ParentEntryKey { get; set; }
    }
}
