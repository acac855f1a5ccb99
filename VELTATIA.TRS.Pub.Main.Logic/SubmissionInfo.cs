using VELTATIA.TRS.Pub.Main.Interface;
using System;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    /// <summary>
    /// Immutable snapshot of a submission's identifiers, module options and region data, fixed at
    /// construction.
    /// </summary>
    public class SubmissionInfo : ISubmissionInfo
    {
        private long _applicationID;
        private long _submissionID;
        private Interface.Enums.ModuleBits _moduleInfo;
        private string _region;
        private string _ich;

        /// <summary>
        /// Initializes an instance of the <see cref="SubmissionInfo"/> class.
        /// </summary>
        /// <param name="applicationID">The application id.</param>
        /// <param name="submissionID">The submission instance id.</param>
        /// <param name="moduleInfo">The module info object with all options for adding modules.</param>
        /// <param name="region">The ICH region of the publication.</param>
        /// <param name="ich">The ICH identifier of the publication.</param>
        public SubmissionInfo(long applicationID, long submissionID,
            VELTATIA.TRS.Pub.Main.Interface.Enums.ModuleBits moduleInfo, string region, string ich)
        {
            _applicationID = applicationID;
            _submissionID = submissionID;
            _moduleInfo = moduleInfo;
            // Region and ich are upper-cased once here so later comparisons need not ignore case;
            // null stays null. ToUpper follows the current culture.
            _region = region != null ? region.ToUpper() : region;
            _ich = ich != null ? ich.ToUpper() : ich;
        }

        #region ISubmissionInfo Members
        public long ApplicationID
        {
            get { return _applicationID; }
        }

        public long SubmissionID
        {
            get { return _submissionID; }
        }

        public Interface.Enums.ModuleBits ModuleInfo
        {
            get { return _moduleInfo; }
        }

        public string Region
        {
            get { return _region; }
        }

        public string Ich
        {
            get { return _ich; }
        }
        #endregion
    }
}
