namespace VELTATIA.TRS.Pub.ICH.Base.Logic
{
    /// <summary>
    /// One indication row of the ICH metadata of a publication.
    /// </summary>
    public class PubIndicationMD
    {
        public MetaDataObject Indication { get; set; }
    }
}
