namespace VELTATIA.TRS.Pub.ICH.Base.Logic
{
    /// <summary>
    /// One product row of the ICH metadata of a publication.
    /// </summary>
    public class PubProductMD
    {
        public MetaDataObject Product { get; set; }

        public MetaDataObject DosageForm { get; set; }

        public MetaDataObject DosageStrength { get; set; }

        public MetaDataObject Manufacturer { get; set; }
    }
}
