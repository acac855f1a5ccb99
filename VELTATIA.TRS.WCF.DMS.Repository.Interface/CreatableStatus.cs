namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public enum CreatableStatus
    {
        Yes,
        No,
        Invalid,
        /// <summary>Other names: the name is taken in the folder; the name or folder cannot take an object.</summary>
        Occupied = No,
        Restricted = Invalid
    }
}
