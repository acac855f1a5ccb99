/*
 * Supports batch cloning: computes the next sequence number of an application and splits a job
 * that names several source submissions into one job per submission.
 */
using System;
using System.Collections;

using VELTATIA.TRS.Common.Core.Interface;

using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;

using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;

using VELTATIA.TRS.Job.Logic;

using Unity;

namespace VELTATIA.TRS.eCTD.Main.Logic
{
    public class BatchCloneLogic
    {
        #region Dependency	

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Logic.Submission> Submission
        {
            get;
            set;
        }

        #endregion


        #region Functions
        /// <summary>
        /// Next number after the last submission returned for the application, e.g. last sequence
        /// 0003 gives 4.
        /// </summary>
        public int IncrementSequence(IEctdApplication app)
        {
            int seqNo;

            var submissions = Submission.Invoke().GetSubmissions(app) as SubmissionCollection;

            var lastSubmission = submissions.GetLast();

            seqNo = lastSubmission.SequenceNumber + 1;
            return seqNo;
        }

        /// <summary>
        /// With more than one source, each submission becomes a clone of the options with an empty
        /// source list and with source and destination set to its sequence number; a null entry
        /// gets int.MaxValue. Sources 3 and 5 give two jobs, 3 to 3 and 5 to 5. Otherwise the
        /// original options come back in a one-element array; null input returns null.
        /// </summary>
        public JobOptions[] SplitMultipleSource(JobOptions options)
        {
            if (options == null) return null;
            var items = new ArrayList();
            if (options.SourceSequenceNumbers != null && options.SourceSequenceNumbers.Count > 1)
            {
                // Each entry must be this Submission type, or the loop throws.
                foreach (VELTATIA.TRS.Common.Region.Core.Base.Logic.Submission sub in options.SourceSequenceNumbers)
                {
                    var joboption = options.Clone() as JobOptions;
                    joboption.SourceSequenceNumbers = new ArrayList();
                    joboption.SourceSequenceNumber = sub == null ? int.MaxValue : sub.SequenceNumber;
                    joboption.DestinationSequenceNumber = joboption.SourceSequenceNumber;
                    items.Add(joboption);
                }
            }
            else
            {
                items.Add(options);
            }
            return items.ToArray(typeof(JobOptions)) as JobOptions[];
        }
        #endregion
    }
}
