/*
 * Holds the job queue used for archiving and reports whether archiving may be used. Archiving is
 * allowed only when it is both enabled and licensed.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.eCTD.Core.Interface;
    using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;

    /// <summary>
    /// For Archive Handling.
    /// </summary>
    public class Archive : IArchive
    {
        #region IHandleHolder Members

        public ISubmission Handle
        {
            get { return _submission; }
        }

        #endregion

        private Submission _submission = null;

        #region IFunctionality Members

        public bool IsEnabled
        {
            get;
        }

        public bool IsLicensed
        {
            get;
        }

        /// <summary>
        /// Both flags must be true. If either one is false, archiving is not allowed.
        /// </summary>
        public bool IsAllowed
        {
            get { return IsEnabled && IsLicensed; }
        }

        #endregion IFunctionality Members

        #region IArchive Members

        /// <summary>
        /// This is part of IArchive, so callers set and read the job queue through the interface.
        /// </summary>
        public VelvovoJobqueue Jobqueue { get; set; }

        #endregion IArchive Members
    }
}
