namespace VELTATIA.TRS.Validation.Region.Europe.Base.Logic
{
    /// <summary>
    /// Regional validation base of the EU region: its backbone is m1/eu/eu-regional.xml.
    /// </summary>
    public abstract class ValClientRegionDtd : VELTATIA.TRS.Validation.Region.Core.Base.ValClientRegionDtd
    {
        public override string Name => "eu";

        public override string FileNameWithoutExtension => "eu-regional";
    }
}
