/*
 * Archives hyperlinks, bookmarks and annotations for an application's submissions and turns the
 * counts for each submission into result models. TableArchive narrows the given submissions to the
 * requested keys and passes them to a table archive service created from an injected factory. For
 * each submission key the service returns, it builds one result entry holding three count
 * messages. Failures are logged rather than thrown.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class TableArchiveLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Instances
        /// </summary>
        private Func<Application> _applicationFunc;
        private ILoginService _loginService;

        /// <summary>
        /// Instances Unity
        /// </summary>
        [Dependency]
        protected Func<ILoginService> LoginServiceFunc { get; set; }

        /// <summary>
        /// Resolved from LoginServiceFunc on first read and cached; stays null while no factory is
        /// injected.
        /// </summary>
        public ILoginService LoginService
        {
            get
            {
                if (_loginService == null && LoginServiceFunc != null)
                {
                    _loginService = LoginServiceFunc();
                }
                return _loginService;
            }
        }

        [Dependency]
        public Func<GrantedEctdApplication> CreateGrantedEctdApplication { get; set; }

        [Dependency]
        public Func<IEctdApplication> CreateEctdApplication { get; set; }

        [Dependency]
        public Func<GrantedSubmission> CreateGrantedSubmission { get; set; }

        [Dependency]
        public Func<GrantedObject> CreateGrantedObject { get; set; }

        [Dependency]
        public Func<ITableArchiveService> CreateTableArchiveService { get; set; }

        /// <summary>
        /// Returns the entries built before any exception, so a failure before the loop gives an
        /// empty list.
        /// </summary>
        public async Task<IList<TableArchiveSubmissionResultModel>> TableArchive(
            TableArchiveModel data,
            IList<ISubmission> submissions)
        {
            List<TableArchiveSubmissionResultModel> tableArchiveResults = new List<TableArchiveSubmissionResultModel>();
            try
            {
                var submissionKeys = submissions.Select(sequence => sequence.ID).ToList();
                var targetNumbers = submissionKeys;
                // With no keys requested, every submission is archived. Otherwise only submissions
                // whose ID is among the keys are archived, in the order of submissions, and
                // requested keys with no matching submission are dropped.
                if ((data.SubmissionKeys != null) && (data.SubmissionKeys.Count() > 0))
                {
                    targetNumbers = submissionKeys.Where(key => data.SubmissionKeys.Contains(key)).ToList();
                }
                // A new service is taken from the factory on every call.
                var tableArchiveService = CreateTableArchiveService();
                var tableArchiveResult = tableArchiveService
                    .ArchiveApplicationWithSubmissionList(
                        data.ArchiveHyperlinks,
                        data.ArchiveBookmarks,
                        data.ArchiveAnnotations,
                        targetNumbers);

                // Entries follow the keys of the service result, not the order of submissions.
                foreach (var submissionKey in tableArchiveResult.Keys)
                {
                    var resultArchive = tableArchiveResult[submissionKey];
                    // SequenceNumber is padded to four digits, e.g. 7 becomes "0007". If a
                    // returned key has no matching submission, FirstOrDefault yields null, reading
                    // SequenceNumber throws, and the catch below ends the loop.
                    TableArchiveSubmissionResultModel tableArchiveSubmissionResult = new TableArchiveSubmissionResultModel()
                    {
                        SubmissionKey = submissionKey,
                        SubmissionNumber = submissions.Where(x => x.ID == submissionKey).FirstOrDefault().SequenceNumber.ToString("0000"),
                        ArchiveHyperlinksResultMessage = new List<ErrorMessage>(),
                        ArchiveBookmarksResultMessage = new List<ErrorMessage>(),
                        ArchiveAnnotationsResultMessage = new List<ErrorMessage>()
                    };
                    // A null result still yields an entry, but all three message lists stay empty.
                    // Otherwise positions 0, 1 and 2 hold the hyperlink, bookmark and annotation
                    // counts, each sent as Params [label, count] with the submission key as
                    // subject.
                    if (resultArchive != null)
                    {
                        ErrorMessage archiveHyperlinkCountMsg = new ErrorMessage()
                        {
                            MessageSubject = submissionKey.ToString(),
                            Params = new List<string>(2) { $"Archived Hyperlinks", resultArchive[0].ToString() }
                        };
                        tableArchiveSubmissionResult.ArchiveHyperlinksResultMessage.Add(archiveHyperlinkCountMsg);
                        ErrorMessage archiveBookmarkCountMsg = new ErrorMessage()
                        {
                            MessageSubject = submissionKey.ToString(),
                            Params = new List<string>(2) { $"Archived Bookmarks", resultArchive[1].ToString() }
                        };
                        tableArchiveSubmissionResult.ArchiveBookmarksResultMessage.Add(archiveBookmarkCountMsg);
                        ErrorMessage archiveAnnotationCountMsg = new ErrorMessage()
                        {
                            MessageSubject = submissionKey.ToString(),
                            Params = new List<string>(2) { $"Archived Annotations", resultArchive[2].ToString() }
                        };
                        tableArchiveSubmissionResult.ArchiveAnnotationsResultMessage.Add(archiveAnnotationCountMsg);
                    }
                    tableArchiveResults.Add(tableArchiveSubmissionResult);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; the caller receives the entries built
                // so far.
                Log.Error($"Ectd - TableArchive throw exception ", ex);
            }

            return await Task.FromResult(tableArchiveResults);
        }
    }
}
