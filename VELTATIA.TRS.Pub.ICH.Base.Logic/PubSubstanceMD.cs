namespace VELTATIA.TRS.Pub.ICH.Base.Logic
{
    /// <summary>
    /// One substance row of the ICH metadata of a publication.
    /// </summary>
    public class PubSubstanceMD
    {
        public MetaDataObject Substance { get; set; }

        public MetaDataObject Manufacturer { get; set; }
    }
}
