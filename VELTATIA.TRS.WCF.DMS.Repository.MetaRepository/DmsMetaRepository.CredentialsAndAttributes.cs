/*
 * Routes credential-list and attribute-list operations to the repository that owns them, picked by
 * the DmsRepositoryName of the first list element. Every public method follows the same steps. It
 * rejects a null or empty list, then a first element whose repository name is null or empty, then
 * a name that is not a key of EndPointToDriver. It then opens a repository with
 * EndPointToRepository, forwards the arguments unchanged and disposes the repository when the call
 * returns or throws. Each rejection is logged at error level when that level is enabled, then
 * raised as ArgumentException.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository, IDmsRepositoryCore, IDmsMetaExecute, IDisposable
    {
        #region Credential

        /// <summary>
        /// Answers whether right is allowed for credential on volume and objectID by delegating to
        /// the owning repository; the checks here only validate routing, and the allow decision
        /// itself comes from the repository.
        /// </summary>
        public bool CredentialListIsAllowedWithCredential(IList<DmsCredential> credentialList, ISecureCredential credential, string volume, string objectID, DmsRights right)
        {
            // A null list short-circuits before Any is called, so no NullReferenceException
            // occurs; an empty list also lands here with the same text, e.g. new
            // List<DmsCredential>() throws ArgumentException.
            if (credentialList == null || !credentialList.Any())
            {
                // The level check only gates the log call; the exception below is thrown either
                // way, so turning error logging off never changes control flow.
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListIsAllowedWithCredential credentialList is null");
                // ArgumentException is raised for the null case too, so a caller catching only
                // ArgumentNullException will not catch it.
                throw new ArgumentException("Argument exception in CredentialListIsAllowedWithCredential credentialList is null");
            }
            // Only the first element decides routing: for a list whose elements carry names "A"
            // then "B", only "A" is checked and used, and "B" is never inspected here.
            if (string.IsNullOrEmpty(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListIsAllowedWithCredential credentialList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in CredentialListIsAllowedWithCredential credentialList.First().DmsRepositoryName is null");
            }
            // Known repository names are the keys of EndPointToDriver; checking here makes an
            // unknown name fail with ArgumentException before any repository is opened.
            if (!EndPointToDriver.ContainsKey(credentialList.First().DmsRepositoryName))
            {
                // The concatenated message is built only when error logging is enabled, because
                // the guard wraps the string concatenation.
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListIsAllowedWithCredential credentialList.First().DmsRepositoryName is unknown: " + credentialList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in CredentialListIsAllowedWithCredential credentialList.First().DmsRepositoryName is unknown: " + credentialList.First().DmsRepositoryName);
            }

            // A fresh repository is opened for each call and the using block disposes it even when
            // the forwarded call throws.
            using (var repository = EndPointToRepository(credentialList.First().DmsRepositoryName))
            {
                // The return value is computed by the repository call before Dispose runs, so the
                // bool reaches the caller intact.
                return repository.CredentialListIsAllowedWithCredential(credentialList, credential, volume, objectID, right);
            }
        }
        /// <summary>
        /// Adds credential through the owning repository; only credentialList is validated here, so
        /// credential itself is passed on unchanged, null included.
        /// </summary>
        public void CredentialListAddWithCredential(IList<DmsCredential> credentialList, DmsCredential credential)
        {
            if (credentialList == null || !credentialList.Any())
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListAddWithCredential credentialList is null");
                throw new ArgumentException("Argument exception in CredentialListAddWithCredential credentialList is null");
            }
            if (string.IsNullOrEmpty(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListAddWithCredential credentialList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in CredentialListAddWithCredential credentialList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListAddWithCredential credentialList.First().DmsRepositoryName is unknown: " + credentialList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in CredentialListAddWithCredential credentialList.First().DmsRepositoryName is unknown: " + credentialList.First().DmsRepositoryName);
            }

            // Nothing is returned, so the whole effect of the add happens inside the repository
            // call, which finishes before the repository is disposed.
            using (var repository = EndPointToRepository(credentialList.First().DmsRepositoryName))
            {
                repository.CredentialListAddWithCredential(credentialList, credential);
            }
        }
        /// <summary>
        /// Validating variant of the add: validate and the out parameter are passed straight
        /// through, so logs is assigned only by the repository; if a guard throws, the method exits
        /// by exception and the caller never sees logs.
        /// </summary>
        public bool CredentialListAddWithValidate(IList<DmsCredential> credentialList, DmsCredential credential, bool validate, out IList<ILogEntry> logs)
        {
            if (credentialList == null || !credentialList.Any())
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListAddWithValidate credentialList is null");
                throw new ArgumentException("Argument exception in CredentialListAddWithValidate credentialList is null");
            }
            if (string.IsNullOrEmpty(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListAddWithValidate credentialList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in CredentialListAddWithValidate credentialList.First().DmsRepositoryName is null");
            }
            // An unknown name is rejected before validation is attempted, so validate has no
            // effect on which guard fires.
            if (!EndPointToDriver.ContainsKey(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListAddWithValidate credentialList.First().DmsRepositoryName is unknown: " + credentialList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in CredentialListAddWithValidate credentialList.First().DmsRepositoryName is unknown: " + credentialList.First().DmsRepositoryName);
            }

            using (var repository = EndPointToRepository(credentialList.First().DmsRepositoryName))
            {
                // The bool result and logs both come from the repository call, which completes
                // before the using block disposes the repository.
                return repository.CredentialListAddWithValidate(credentialList, credential, validate, out logs);
            }
        }
        /// <summary>
        /// Hands domain, userName, password and path to the owning repository; none of these four
        /// strings is checked here, so null or empty values reach the repository as given.
        /// </summary>
        public void CredentialListAdd(IList<DmsCredential> credentialList, string domain, string userName, string password, string path)
        {
            if (credentialList == null || !credentialList.Any())
            {
                if(Log.IsErrorEnabled)
                    Log.Error("Argument exception in CredentialListAdd credentialList is null");
                throw new ArgumentException("Argument exception in CredentialListAdd credentialList is null");
            }
            if (string.IsNullOrEmpty(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListAdd credentialList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in CredentialListAdd credentialList.First().DmsRepositoryName is null");
            }
            // Same routing rule as the other credential methods: the first credential's name must
            // be a key of EndPointToDriver.
            if (!EndPointToDriver.ContainsKey(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListAdd credentialList.First().DmsRepositoryName is unknown: " + credentialList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in CredentialListAdd credentialList.First().DmsRepositoryName is unknown: " + credentialList.First().DmsRepositoryName);
            }

            using (var repository = EndPointToRepository(credentialList.First().DmsRepositoryName))
            {
                repository.CredentialListAdd(credentialList, domain, userName, password, path);
            }
        }

        /// <summary>
        /// Selects credentials for path and baseDirectoryNames in the owning repository; the
        /// returned list is whatever that repository returns, and an empty input list never gets
        /// that far because the guard below throws.
        /// </summary>
        public IList<DmsCredential> CredentialListSelectCredentials(IList<DmsCredential> credentialList, IList<string> baseDirectoryNames, string path)
        {
            if (credentialList == null || !credentialList.Any())
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListSelectCredentials credentialList is null");
                throw new ArgumentException("Argument exception in CredentialListSelectCredentials credentialList is null");
            }
            if (string.IsNullOrEmpty(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListSelectCredentials credentialList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in CredentialListSelectCredentials credentialList.First().DmsRepositoryName is null");
            }
            // A list whose first element names an unregistered repository, e.g. "X" with no
            // EndPointToDriver key "X", throws here with "X" appended to the message.
            if (!EndPointToDriver.ContainsKey(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in CredentialListSelectCredentials credentialList.First().DmsRepositoryName is unknown: " + credentialList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in CredentialListSelectCredentials credentialList.First().DmsRepositoryName is unknown: " + credentialList.First().DmsRepositoryName);
            }

            using (var repository = EndPointToRepository(credentialList.First().DmsRepositoryName))
            {
                // The selected list is produced before Dispose runs, so it is returned to the
                // caller after the repository is closed.
                return repository.CredentialListSelectCredentials(credentialList, baseDirectoryNames, path);
            }
        }

        #endregion Credential

        #region Attribute


        /// <summary>
        /// Persists the attribute list through the repository named by its first element;
        /// attributes naming other repositories in the same list go to that same repository, since
        /// only the first name is read.
        /// </summary>
        public void AttributeListSave(IList<DmsAttribute> attributeList)
        {
            if (attributeList == null || !attributeList.Any())
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListSave attributeList is null");
                throw new ArgumentException("Argument exception in AttributeListSave attributeList is null");
            }
            // A first attribute with DmsRepositoryName = "" fails here just like null, because
            // IsNullOrEmpty treats both alike.
            if (string.IsNullOrEmpty(attributeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListSave attributeList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in AttributeListSave attributeList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(attributeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListSave attributeList.First().DmsRepositoryName is unknown: " + attributeList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in AttributeListSave attributeList.First().DmsRepositoryName is unknown: " + attributeList.First().DmsRepositoryName);
            }

            // The whole list goes to one repository in a single call; nothing is split by
            // repository name here.
            using (var repository = EndPointToRepository(attributeList.First().DmsRepositoryName))
            {
                repository.AttributeListSave(attributeList);
            }
        }
        /// <summary>
        /// Only attributeList is guarded and used for routing; list is forwarded unchecked, so its
        /// elements' repository names, and a null or empty list, are left to the repository.
        /// </summary>
        public void AttributeListAddRange(IList<DmsAttribute> attributeList, IList<DmsAttribute> list)
        {
            if (attributeList == null || !attributeList.Any())
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListAddRange attributeList is null");
                throw new ArgumentException("Argument exception in AttributeListAddRange attributeList is null");
            }
            if (string.IsNullOrEmpty(attributeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListAddRange attributeList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in AttributeListAddRange attributeList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(attributeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListAddRange attributeList.First().DmsRepositoryName is unknown: " + attributeList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in AttributeListAddRange attributeList.First().DmsRepositoryName is unknown: " + attributeList.First().DmsRepositoryName);
            }

            // Routing follows attributeList's first element: if it names "A", list is handed to
            // repository "A" whatever names its own elements carry.
            using (var repository = EndPointToRepository(attributeList.First().DmsRepositoryName))
            {
                repository.AttributeListAddRange(attributeList, list);
            }
        }
        /// <summary>
        /// Looks up one attribute by name through the repository; name is not checked here, and the
        /// result for a missing name is decided by the repository.
        /// </summary>
        public DmsAttribute AttributeListGetAttributeWithName(IList<DmsAttribute> attributeList, string name)
        {
            if (attributeList == null || !attributeList.Any())
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListGetAttributeWithName attributeList is null");
                throw new ArgumentException("Argument exception in AttributeListGetAttributeWithName attributeList is null");
            }
            if (string.IsNullOrEmpty(attributeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListGetAttributeWithName attributeList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in AttributeListGetAttributeWithName attributeList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(attributeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListGetAttributeWithName attributeList.First().DmsRepositoryName is unknown: " + attributeList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in AttributeListGetAttributeWithName attributeList.First().DmsRepositoryName is unknown: " + attributeList.First().DmsRepositoryName);
            }

            // The attribute returned is read from the repository call before the using block
            // disposes the repository.
            using (var repository = EndPointToRepository(attributeList.First().DmsRepositoryName))
            {
                return repository.AttributeListGetAttributeWithName(attributeList, name);
            }
        }
        /// <summary>
        /// Same lookup, keyed by AttributeType instead of a name; only attributeList is validated,
        /// attributeType is forwarded as given.
        /// </summary>
        public DmsAttribute AttributeListGetAttribute(IList<DmsAttribute> attributeList, AttributeType attributeType)
        {
            if (attributeList == null || !attributeList.Any())
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListGetAttribute attributeList is null");
                throw new ArgumentException("Argument exception in AttributeListGetAttribute attributeList is null");
            }
            if (string.IsNullOrEmpty(attributeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListGetAttribute attributeList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in AttributeListGetAttribute attributeList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(attributeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListGetAttribute attributeList.First().DmsRepositoryName is unknown: " + attributeList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in AttributeListGetAttribute attributeList.First().DmsRepositoryName is unknown: " + attributeList.First().DmsRepositoryName);
            }

            using (var repository = EndPointToRepository(attributeList.First().DmsRepositoryName))
            {
                // Whatever attribute the repository picks for attributeType is returned directly,
                // with no further filtering in this method.
                return repository.AttributeListGetAttribute(attributeList, attributeType);
            }
        }
        /// <summary>
        /// Returns attribute info records for the list from the owning repository; all three guards
        /// run before any repository is opened, so a rejected list never opens one.
        /// </summary>
        public IList<DmsAttributeInfo> AttributeListGetAttributeInfos(IList<DmsAttribute> attributeList)
        {
            if (attributeList == null || !attributeList.Any())
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListGetAttributeInfos attributeList is null");
                throw new ArgumentException("Argument exception in AttributeListGetAttributeInfos attributeList is null");
            }
            if (string.IsNullOrEmpty(attributeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListGetAttributeInfos attributeList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in AttributeListGetAttributeInfos attributeList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(attributeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                     Log.Error("Argument exception in AttributeListGetAttributeInfos attributeList.First().DmsRepositoryName is unknown: " + attributeList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in AttributeListGetAttributeInfos attributeList.First().DmsRepositoryName is unknown: " + attributeList.First().DmsRepositoryName);
            }
            using (var repository = EndPointToRepository(attributeList.First().DmsRepositoryName))
            {
                // The info list comes straight from the repository call and is returned after the
                // repository is disposed.
                return repository.AttributeListGetAttributeInfos(attributeList);
            }
        }

        #endregion
    }
}
