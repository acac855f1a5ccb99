/*
 * Property bag of the settings for creating a submission: application, sequence, folders,
 * templates, inheriting submissions, region and rendition. Nothing here checks the values, and
 * Status and IsDetached start at -1, which leaves them apart from any value a caller sets.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class CreateSubmissionInfo : ICreateSubmissionInfo
    {
        private IApplication _application = null;

        private int _sequenceNumber = 0;

        private string _defaultCopyFolder = string.Empty;

        /// <summary>
        /// Starts at -1 until a caller sets a status.
        /// </summary>
        private long _status = -1L;

        /// <summary>
        /// Also starts at -1; kept as a long rather than a bool.
        /// </summary>
        private long _isDetached = -1L;

        /// <summary>
        /// Taken when the object is built, not when the submission is created, so a long-lived
        /// instance carries an older time.
        /// </summary>
        private DateTime _submissionDate = DateTime.Now;

        private IEctdTemplate _regionalTemplate = null;

        private IEctdTemplate _ichTemplate = null;

        /// <summary>
        /// Defaults to true, so inheriting ICH content is on unless a caller turns it off.
        /// </summary>
        public bool EnableToInheritIch { get; set; } = true;

        /// <summary>
        /// Tells Unity to build this type with the parameterless constructor.
        /// </summary>
        [InjectionConstructor]
        public CreateSubmissionInfo() { }

        public IApplication Application
        {
            get
            {
                return _application;
            }
            set
            {
                _application = value;
            }
        }

        public int SequenceNumber
        {
            get
            {
                return _sequenceNumber;
            }
            set
            {
                _sequenceNumber = value;
            }
        }

        public string DefaultCopyFolder
        {
            get
            {
                return _defaultCopyFolder;
            }
            set
            {
                _defaultCopyFolder = value;
            }
        }

        /// <summary>
        /// Unlike DefaultCopyFolder, this one starts as null, not as an empty string.
        /// </summary>
        public string DefaultOutputFolder { get; set; }

        public long Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        public DateTime SubmissionDate
        {
            get
            {
                return _submissionDate;
            }
            set
            {
                _submissionDate = value;
            }
        }

        public IEctdTemplate RegionalTemplate
        {
            get
            {
                return _regionalTemplate;
            }
            set
            {
                _regionalTemplate = value;
            }
        }

        public IEctdTemplate ICHTemplate
        {
            get
            {
                return _ichTemplate;
            }
            set
            {
                _ichTemplate = value;
            }
        }

        public ISubmission[] InheritingSubmissions { get; set; }

        public IClientRegion ClientRegion { get; set; }

        public bool CopyExistingVirtualLinks { get; set; }

        public string Description { get; set; }

        public RenditionType RenditionType { get; set; }

        public long IsDetached { get => _isDetached; set => _isDetached = value; }
    }
}
