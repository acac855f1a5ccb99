namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public enum CreatableStatus
    {
        Yes,
        No,
        Invalid
    }
}
