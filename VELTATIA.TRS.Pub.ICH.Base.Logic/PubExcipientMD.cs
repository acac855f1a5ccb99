namespace VELTATIA.TRS.Pub.ICH.Base.Logic
{
    /// <summary>
    /// One excipient row of the ICH metadata of a publication.
    /// </summary>
    public class PubExcipientMD
    {
        public MetaDataObject Excipient { get; set; }
    }
}
