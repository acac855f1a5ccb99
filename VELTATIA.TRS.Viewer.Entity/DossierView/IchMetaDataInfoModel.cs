/*
 * Holds one dossier's ICH metadata in three shapes: a list of values per field, a single
 * IchMetadata record, and per-sequence key/value entries. Every collection and the record start
 * non-null and empty, so values can be added without null checks. DossierKey and SequenceKey
 * default to zero.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class IchMetaDataInfoModel
    {
        public long DossierKey { get; set; } 
        
        public List<string> Substance { get; set; } = new List<string>();

        public List<string> Manufacturer { get; set; } = new List<string>();

        public List<string> Product { get; set; } = new List<string>();

        public List<string> DosageForm { get; set; } = new List<string>();

        public List<string> Excipient { get; set; } = new List<string>();

        public List<string> Indication { get; set; } = new List<string>();

        public List<string> NovelExcipient { get; set; } = new List<string>();

        public List<string> Container { get; set; } = new List<string>();

        public List<string> Facility { get; set; } = new List<string>();

        public List<string> Component { get; set; } = new List<string>();

        public List<string> Descriptor { get; set; } = new List<string>();

        public IchMetadata IchMetadata { get; set; } = new IchMetadata();

        public List<MetaDataInfoBySequence> MetaDataInfoBySequences { get; set; } = new List<MetaDataInfoBySequence>();

    }

    public class MetaDataInfoBySequence
    {
        public long SequenceKey { get; set; } = 0;
        /// <summary>
        /// MetaValues is a public field rather than a property, unlike every other member in these
        /// three classes.
        /// </summary>
        public List<MetaDataInfo> MetaValues = new List<MetaDataInfo>();
    }

    public class MetaDataInfo
    {
        public long MetaKey { get; set; }
        public string MetaValue { get; set; }
    }

}
