namespace VELTATIA.TRS.Validation.Region.UnitedStates.Base.Logic
{
    /// <summary>
    /// Regional validation base of the US region: its backbone is m1/us/us-regional.xml.
    /// </summary>
    public abstract class ValClientRegionDtd : VELTATIA.TRS.Validation.Region.Core.Base.ValClientRegionDtd
    {
        public override string Name => "us";

        public override string FileNameWithoutExtension => "us-regional";

        public override void Dispose()
        {
        }
    }
}
