namespace VELTATIA.TRS.Pub.ICH.Base.Logic
{
    /// <summary>
    /// One novel excipient row of the ICH metadata of a publication.
    /// </summary>
    public class PubNovelMD
    {
        public MetaDataObject Novel { get; set; }
    }
}
