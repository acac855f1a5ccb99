using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// TableArchiveService
    /// </summary>
    public class TableArchiveService : ITableArchiveService
    {
        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region Private

        /// <summary>
        /// The User logon factory key
        /// </summary>
        private const string UserLogonFactoryKey = @"User Logon";

        /// <summary>
        /// The _db table archive repository
        /// </summary>
        private IDBTableArchiveRepository _dbTableArchiveRepository;

        #endregion Private

        #region Dependancy Injection
        /// <summary>
        /// Gets or sets the create trs user.
        /// </summary>
        [Dependency]
        public Func<IUser> CreateTrsUser { get; set; }

        /// <summary>
        /// Gets or sets the service helper.
        /// </summary>
        /// <value>
        /// The service helper.
        /// </value>
        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// Gets or sets a registry factory functions.
        /// </summary>
        /// <value>
        /// The get registry factory.
        /// </value>
        public Func<RegistryFactory> GetRegistryFactory { get; set; }

        /// <summary>
        /// Gets or sets the get table archive service.
        /// </summary>
        /// <value>
        /// The get table archive service.
        /// </value>
        public Func<ITableArchiveService> GetTableArchiveService { get; set; }

        /// <summary>
        /// Gets or sets the get DBTable archive repository.
        /// </summary>
        /// <value>
        /// The get DBTable archive repository.
        /// </value>
        [Dependency]
        public Func<IDBTableArchiveRepository> GetDBTableArchiveRepository { get; set; }

        /// <summary>
        /// Gets the DBTable archive repository.
        /// </summary>
        /// <value>
        /// The DBTable archive repository.
        /// </value>
        protected IDBTableArchiveRepository DBTableArchiveRepository
        {
            get
            {
                // The repository is resolved on first use and cached for the life of this service.
                // While no factory is injected it stays null, so every archive call fails inside
                // its try block and is only logged.
                if (_dbTableArchiveRepository == null && GetDBTableArchiveRepository != null)
                {
                    _dbTableArchiveRepository = GetDBTableArchiveRepository();
                }
                return _dbTableArchiveRepository;
            }
        }
        #endregion Dependancy Injection

        /// <summary>
        /// Iterate through ours table of Annotations, HyperLink and Bookmars and archeive the items based od=n the checkboxes that are check
        /// </summary>
        /// <param name="archiveHyperlinks">The archive hyperlinks.</param>
        /// <param name="archiveBookmarks">The archive bookmarks.</param>
        /// <param name="archiveAnnotations">The archive annotations.</param>
        /// <returns></returns>
        List<long> ITableArchiveService.ArchiveDeletedItem(bool archiveHyperlinks, bool archiveBookmarks, bool archiveAnnotations)
        {

            // Returns three keys in a fixed order: hyperlinks, bookmarks, annotations. A category
            // that is unchecked or whose archive throws keeps 0. With only bookmarks checked and
            // 57 returned, the list is [0, 57, 0].
            List<long> lastarchivedkeys = new List<long>();
            // The user name is read once, before any archiving. If the login has no user, this
            // throws out of the method and nothing is archived.
            string userName = ServiceHelper().LoginService.User.Name;
            long hklastarchivedkey = 0;
            long bmlastarchivedkey = 0;
            long anlastarchivedkey = 0;

            if (archiveHyperlinks)
            {
                // Each category has its own try block, so a failure in one is logged and the
                // others still run. Callers cannot tell a failed category from an unchecked one,
                // since both give 0.
                try
                {
                    hklastarchivedkey = DBTableArchiveRepository.ArchiveDeletedHyperlinks(userName);
                }
                catch (Exception ex)
                {
                    Log.Error("ArchiveDeletedItem - Hyperlinks throw exception:", ex);
                }
            }

            if (archiveBookmarks)
            {
                try
                {
                    bmlastarchivedkey = DBTableArchiveRepository.ArchiveDeletedBookmarks(userName);
                }
                catch (Exception ex)
                {
                    Log.Error("ArchiveDeletedItem - Bookmarks throw exception:", ex);
                }
            }
            if (archiveAnnotations)
            {
                try
                {
                    anlastarchivedkey = DBTableArchiveRepository.ArchiveDeletedAnnotations(userName);
                }
                catch (Exception ex)
                {
                    Log.Error("ArchiveDeletedItem - Annotations throw exception:", ex);
                }
            }
            lastarchivedkeys.Add(hklastarchivedkey);
            lastarchivedkeys.Add(bmlastarchivedkey);
            lastarchivedkeys.Add(anlastarchivedkey);
            return lastarchivedkeys;
        }

        /// <summary>
        /// Iterate through ours table of Annotations, HyperLink and Bookmars and archeive the items based od=n the checkboxes that are check
        /// </summary>
        /// <param name="archiveHyperlinks">The archive hyperlinks.</param>
        /// <param name="archiveBookmarks">The archive bookmarks.</param>
        /// <param name="archiveAnnotations">The archive annotations.</param>
        /// <param name="submissionKeys">The submission keys.</param>
        /// <returns></returns>
        public IDictionary<long, List<long>> ArchiveApplicationWithSubmissionList(bool archiveHyperlinks, bool archiveBookmarks, bool archiveAnnotations, IList<long> submissionKeys)
        {

            // Holds one entry per submission key, each a list of [hyperlinks, bookmarks,
            // annotations]. An empty key list gives an empty dictionary; a null list throws.
            IDictionary<long, List<long>> lastarchivedkeys = new Dictionary<long, List<long>>();
            long hklastarchivedkey = 0;
            long bmlastarchivedkey = 0;
            long anlastarchivedkey = 0;
            string userName = ServiceHelper().LoginService.User.Name;
            // Keys must be distinct. Dictionary.Add throws ArgumentException on a repeat, after
            // that key's archive calls have already run. The results gathered so far are then not
            // returned.
            foreach (var pkey in submissionKeys)
            {
                if (archiveHyperlinks)
                {
                    // Failures are logged per category and the loop goes on to the next submission
                    // key.
                    try
                    {
                        hklastarchivedkey = DBTableArchiveRepository.ArchiveSubmissionHyperlinks(userName, pkey);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("ArchiveDeletedItem - Hyperlinks throw exception:", ex);
                    }
                }

                if (archiveBookmarks)
                {
                    try
                    {
                        bmlastarchivedkey = DBTableArchiveRepository.ArchiveSubmissionBookmarks(userName, pkey);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("ArchiveDeletedItem - Bookmarks throw exception:", ex);
                    }
                }
                if (archiveAnnotations)
                {
                    try
                    {
                        anlastarchivedkey = DBTableArchiveRepository.ArchiveSubmissionAnnotations(userName, pkey);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("ArchiveDeletedItem - Annotations throw exception:", ex);
                    }
                }
                var lastKeys = new List<long>();
                lastKeys.Add(hklastarchivedkey);
                lastKeys.Add(bmlastarchivedkey);
                lastKeys.Add(anlastarchivedkey);
                lastarchivedkeys.Add(pkey, lastKeys);
            }
            return lastarchivedkeys;
        }




        /// <summary>
        /// Iterate through ours table of Annotations, HyperLink and Bookmars and archeive the items based od=n the checkboxes that are check
        /// </summary>
        /// <param name="archiveHyperlinks">The archive hyperlinks.</param>
        /// <param name="archiveBookmarks">The archive bookmarks.</param>
        /// <param name="archiveAnnotations">The archive annotations.</param>
        /// <param name="publicationKey">The publication key.</param>
        /// <returns></returns>
        public IDictionary<long, long> ArchivePublication(bool archiveHyperlinks, bool archiveBookmarks, bool archiveAnnotations, long publicationKey)
        {

            IDictionary<long, long> lastarchivedkeys = new Dictionary<long, long>();
            long hklastarchivedkey = 0;
            long bmlastarchivedkey = 0;
            long anlastarchivedkey = 0;

            // A zero or negative key returns an empty dictionary before the login user is read, so
            // nothing is archived.
            if (!(publicationKey > 0))
            {
                return lastarchivedkeys;
            }

            string userName = ServiceHelper().LoginService.User.Name;
            if (archiveHyperlinks)
            {
                try
                {
                    hklastarchivedkey = DBTableArchiveRepository.ArchivePublicationHyperlinks(userName, publicationKey);
                }
                catch (Exception ex)
                {
                    Log.Error("ArchiveDeletedItem - Hyperlinks throw exception:", ex);
                }
            }

            if (archiveBookmarks)
            {
                try
                {
                    bmlastarchivedkey = DBTableArchiveRepository.ArchivePublicationBookmarks(userName, publicationKey);
                }
                catch (Exception ex)
                {
                    Log.Error("ArchiveDeletedItem - Bookmarks throw exception:", ex);
                }
            }
            if (archiveAnnotations)
            {
                try
                {
                    anlastarchivedkey = DBTableArchiveRepository.ArchivePublicationAnnotations(userName, publicationKey);
                }
                catch (Exception ex)
                {
                    Log.Error("ArchiveDeletedItem - Annotations throw exception:", ex);
                }
            }
            lastarchivedkeys[publicationKey] = hklastarchivedkey;
            lastarchivedkeys[publicationKey] = bmlastarchivedkey;
            lastarchivedkeys[publicationKey] = anlastarchivedkey;
            return lastarchivedkeys;
        }





    }


}
