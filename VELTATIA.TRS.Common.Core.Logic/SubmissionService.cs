/*
 * Returns the submissions of one application as a list by asking a database submission repository,
 * obtained from an injected factory, for them.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class SubmissionService : ISubmissionService
    {
        [Dependency] public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }

        /// <summary>
        /// get list submissions of application
        /// </summary>
        /// <param name="applicationId"> application id </param>
        /// <returns>List submissions of application</returns>
        public List<EctdSubmission> GetSubmissions(long applicationId)
        {
            // The factory is invoked on every call; ToList then copies the repository's sequence
            // into a new list, enumerating it here.
            IEnumerable<EctdSubmission> result = GetDBSubmissionRepository().GetSubmissionsbyApplicationkeyToList(applicationId);
            return result.ToList();
        }
    }
}
