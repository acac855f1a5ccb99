using System.Collections.Generic;

namespace VELTATIA.TRS.Pub.ICH.Base.Logic
{
    /// <summary>
    /// The ICH metadata rows of a publication, by kind; a load fills the kinds it reads.
    /// </summary>
    public class MetaDataCollection
    {
        public List<PubNovelMD> Novels { get; set; }

        public List<PubIndicationMD> Indications { get; set; }

        public List<PubProductMD> Products { get; set; }

        public List<PubSubstanceMD> Substances { get; set; }

        public List<PubExcipientMD> Excipients { get; set; }
    }
}
