namespace VELTATIA.TRS.API.eCTD.Integration
{
    /// <summary>
    /// Region codes as submissions store them (ISubmission.Region holds the member name).
    /// </summary>
    public enum RegionCodeEnum
    {
        US,
        EAEU
    }
}
