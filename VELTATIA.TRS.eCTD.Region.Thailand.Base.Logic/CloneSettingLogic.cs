namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Contains the logic to deal with clone settings
    /// </summary>
    public class CloneSettingLogic : Core.Base.Logic.CloneSettingLogic
    {
        /// <summary>
        /// Clone settings for Thailand use the core logic as is.
        /// </summary>
        public CloneSettingLogic()
        {
        }
    }
}
