/*
 * Sends version and rendition operations to the back-end repository named on the data itself. Each
 * public method checks its argument and takes the DmsRepositoryName from the single item, or from
 * the first element of a list. It confirms that name is a key of EndPointToDriver, gets an
 * IDmsRepository from EndPointToRepository, forwards the call with its arguments unchanged, and
 * disposes the repository through a using block. A failed check is written to Log at error level
 * and raised as ArgumentException before any repository is opened. These methods read only Log,
 * EndPointToDriver and EndPointToRepository, so none depends on another having run first.
 */
using log4net;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository, IDmsRepositoryCore, IDmsMetaExecute, IDisposable
    {
        #region IDmsRepositoryCore

        /// <summary>
        /// Only the first version picks the target repository, and the whole list goes to that one
        /// repository in a single call. For example, three versions whose first carries a
        /// DmsRepositoryName that is a key of EndPointToDriver open one repository. That repository
        /// receives all three versions and the fields selector, and is disposed once its list comes
        /// back. Names on the second and later versions are not read here.
        /// </summary>
        public IList<DmsDocumentInfo> VersionListGetPrimaryRenditionInfosWithFields(IList<DmsVersion> versionList, DmsDocumentInfoFields fields)
        {
            // The null-or-empty test must come before any First() call, because First() on an
            // empty list throws InvalidOperationException rather than the ArgumentException
            // callers get here.
            if (versionList == null ||
                !versionList.Any())
            {
                // The IsErrorEnabled guard only skips the log write. The exception on the next
                // line is thrown whether or not error logging is on.
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetPrimaryRenditionInfosWithFields versionList is null");
                throw new ArgumentException("Argument exception in VersionListGetPrimaryRenditionInfosWithFields versionList is null");
            }

            // A null or empty name is rejected here, so the EndPointToDriver lookup below only
            // ever receives a non-empty name.
            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetPrimaryRenditionInfosWithFields versionList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VersionListGetPrimaryRenditionInfosWithFields versionList.First().DmsRepositoryName is null");

            }

            // Membership in EndPointToDriver is the test for a known repository name. Without this
            // check, an unknown name would reach EndPointToRepository, and what happens there is
            // not decided in this method.
            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                // The concatenation with the unknown name sits inside the guarded call, so the
                // message string is only built when error logging is enabled.
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetPrimaryRenditionInfosWithFields versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in VersionListGetPrimaryRenditionInfosWithFields versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);

            }

            // Return inside the using block: the repository's result is computed first, then
            // Dispose runs before the list reaches the caller. Dispose also runs if the forwarded
            // call throws, and that exception propagates unchanged.
            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListGetPrimaryRenditionInfosWithFields(versionList, fields);
            }
        }
        /// <summary>
        /// Same three checks and routing as the primary-rendition method, without a fields
        /// selector. The repository chosen by the first version's name returns rendition infos for
        /// the whole list.
        /// </summary>
        public IList<DmsDocumentInfo> VersionListGetAllRenditionInfos(IList<DmsVersion> versionList)
        {
            if (versionList == null ||
                !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetAllRenditionInfos versionList is null");
                throw new ArgumentException("Argument exception in VersionListGetAllRenditionInfos versionList is null");
            }

            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetAllRenditionInfos versionList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VersionListGetAllRenditionInfos versionList.First().DmsRepositoryName is null");

            }

            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetAllRenditionInfos versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in VersionListGetAllRenditionInfos versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);

            }

            // The repository is disposed as soon as VersionListGetAllRenditionInfos returns, so a
            // later call on this class opens a repository again through EndPointToRepository.
            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListGetAllRenditionInfos(versionList);
            }
        }
        /// <summary>
        /// Same validation and routing by the first version's DmsRepositoryName. The fields
        /// argument is passed through untouched and is not checked for null here.
        /// </summary>
        public IList<DmsDocumentInfo> VersionListGetAllRenditionInfosWithFields(IList<DmsVersion> versionList, DmsDocumentInfoFields fields)
        {
            if (versionList == null ||
                !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetAllRenditionInfosWithFields versionList is null");
                throw new ArgumentException("Argument exception in VersionListGetAllRenditionInfosWithFields versionList is null");
            }

            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetAllRenditionInfosWithFields versionList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VersionListGetAllRenditionInfosWithFields versionList.First().DmsRepositoryName is null");

            }

            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetAllRenditionInfosWithFields versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in VersionListGetAllRenditionInfosWithFields versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);

            }

            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListGetAllRenditionInfosWithFields(versionList, fields);
            }
        }
        /// <summary>
        /// The contentTypes list is not validated in this method. A null or empty contentTypes goes
        /// to the repository as given, and the result depends on that repository's handling.
        /// </summary>
        public IList<DmsDocumentInfo> VersionListGetRenditionInfos(IList<DmsVersion> versionList, IList<ContentType> contentTypes)
        {
            if (versionList == null ||
                !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetRenditionInfos versionList is null");
                throw new ArgumentException("Argument exception in VersionListGetRenditionInfos versionList is null");
            }

            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetRenditionInfos versionList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VersionListGetRenditionInfos versionList.First().DmsRepositoryName is null");

            }

            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetRenditionInfos versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in VersionListGetRenditionInfos versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);

            }

            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListGetRenditionInfos(versionList, contentTypes);
            }
        }
        /// <summary>
        /// Combines a content-type filter with a fields selector. Both are forwarded untouched, and
        /// only versionList and its first element's repository name are checked before routing.
        /// </summary>
        public IList<DmsDocumentInfo> VersionListGetRenditionInfosWithContentTypes(IList<DmsVersion> versionList, IList<ContentType> contentTypes, DmsDocumentInfoFields fields)
        {
            if (versionList == null ||
                !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetRenditionInfosWithContentTypes versionList is null");
                throw new ArgumentException("Argument exception in VersionListGetRenditionInfosWithContentTypes versionList is null");
            }

            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetRenditionInfosWithContentTypes versionList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VersionListGetRenditionInfosWithContentTypes versionList.First().DmsRepositoryName is null");

            }

            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetRenditionInfosWithContentTypes versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in VersionListGetRenditionInfosWithContentTypes versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);

            }

            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListGetRenditionInfosWithContentTypes(versionList, contentTypes, fields);
            }
        }

        #endregion

        #region IDmsMetaExecute

        /// <summary>
        /// Only versionList is validated and used for routing. The second list is not checked at
        /// all, so a null or empty list reaches the repository's VersionListAddRange unchanged. It
        /// is sent to the repository named by versionList's first element, whatever names its own
        /// items carry.
        /// </summary>
        public void VersionListAddRange(IList<DmsVersion> versionList, IList<DmsVersion> list)
        {
            if (versionList == null ||
                !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListAddRange versionList is null");
                throw new ArgumentException("Argument exception in VersionListAddRange versionList is null");
            }

            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListAddRange versionList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VersionListAddRange versionList.First().DmsRepositoryName is null");

            }

            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListAddRange versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in VersionListAddRange versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);

            }

            // Nothing is returned. Any effect of the add lives in the chosen repository, and it
            // must be complete before Dispose runs at the end of this block.
            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                repository.VersionListAddRange(versionList, list);
            }
        }

        #endregion

        #region Execute

        /// <summary>
        /// A single version replaces the list checks: a null version throws ArgumentException here,
        /// before its DmsRepositoryName is read.
        /// </summary>
        public void VersionCreatePDFRendition(DmsVersion version)
        {

            if (version == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionCreatePDFRendition version is null");
                throw new ArgumentException("Argument exception in VersionCreatePDFRendition version is null");
            }

            // The repository name must be set on the version itself, because no other input here
            // can select a repository.
            if (String.IsNullOrEmpty(version.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionCreatePDFRendition version.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VersionCreatePDFRendition version.DmsRepositoryName is null");

            }

            if (!EndPointToDriver.ContainsKey(version.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionCreatePDFRendition version.DmsRepositoryName is unknown: " + version.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VersionCreatePDFRendition version.DmsRepositoryName is unknown: " + version.DmsRepositoryName);

            }

            // The repository chosen by the version's name does the PDF work. This method only
            // checks the input and disposes the repository afterwards.
            using (IDmsRepository repository = EndPointToRepository(version.DmsRepositoryName))
            {
                repository.VersionCreatePDFRendition(version);
            }
        }
        /// <summary>
        /// The stream bw is neither read, wrapped nor disposed here. It goes straight to the
        /// repository, so whoever passed it in still owns it and must close it.
        /// </summary>
        public void VersionCreateRendition(DmsVersion version, Stream bw, ContentType contentType)
        {

            if (version == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionCreateRendition version is null");
                throw new ArgumentException("Argument exception in VersionCreateRendition version is null");
            }

            // Checked before the EndPointToDriver lookup. For example, a version with an empty
            // DmsRepositoryName throws at this step, and bw is left untouched.
            if (String.IsNullOrEmpty(version.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionCreateRendition version.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VersionCreateRendition version.DmsRepositoryName is null");

            }

            if (!EndPointToDriver.ContainsKey(version.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionCreateRendition version.DmsRepositoryName is unknown: " + version.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VersionCreateRendition version.DmsRepositoryName is unknown: " + version.DmsRepositoryName);

            }

            using (IDmsRepository repository = EndPointToRepository(version.DmsRepositoryName))
            {
                repository.VersionCreateRendition(version, bw, contentType);
            }
        }
        /// <summary>
        /// Returns whatever DmsRendition the routed repository produces for the version and content
        /// type. The contentType is not checked here and is passed through as given.
        /// </summary>
        public DmsRendition VersionGetRendition(DmsVersion version, ContentType contentType)
        {
            if (version == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionGetRendition version is null");
                throw new ArgumentException("Argument exception in VersionGetRendition version is null");
            }

            if (String.IsNullOrEmpty(version.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionGetRendition version.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VersionGetRendition version.DmsRepositoryName is null");

            }

            if (!EndPointToDriver.ContainsKey(version.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionGetRendition version.DmsRepositoryName is unknown: " + version.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VersionGetRendition version.DmsRepositoryName is unknown: " + version.DmsRepositoryName);

            }

            using (IDmsRepository repository = EndPointToRepository(version.DmsRepositoryName))
            {
                // The rendition object is returned after the repository that produced it has been
                // disposed. Callers get it only once the using block has closed the repository.
                return repository.VersionGetRendition( version, contentType);
            }
        }


        #endregion

        #region IDmsRepositoryIntegration

        /// <summary>
        /// Routing by the first rendition's DmsRepositoryName works the same way as for version
        /// lists. A rendition list that is null or empty fails before any repository is opened.
        /// </summary>
        public IList<DmsVersion> RenditionListGetVersions(IList<DmsRendition> renditionList)
        {
            if (renditionList == null ||
                !renditionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetVersions renditionList is null");
                throw new ArgumentException("Argument exception in RenditionListGetVersions renditionList is null");
            }

            if (String.IsNullOrEmpty(renditionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetVersions renditionList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in RenditionListGetVersions renditionList.First().DmsRepositoryName is null");

            }

            // Only the first rendition's name is looked up. The list as a whole is then handed to
            // that one repository to resolve versions.
            if (!EndPointToDriver.ContainsKey(renditionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetVersions renditionList.First().DmsRepositoryName is unknown: " + renditionList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in RenditionListGetVersions renditionList.First().DmsRepositoryName is unknown: " + renditionList.First().DmsRepositoryName);

            }

            using (IDmsRepository repository = EndPointToRepository(renditionList.First().DmsRepositoryName))
            {
                return repository.RenditionListGetVersions(renditionList);
            }
        }

        /// <summary>
        /// Single-rendition counterpart of RenditionListGetVersions. It applies the same null,
        /// empty-name and unknown-name checks in that order, so each failure raises
        /// ArgumentException with its own logged message.
        /// </summary>
        public DmsVersion RenditionGetVersion(DmsRendition rendition)
        {
            if (rendition == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetVersion rendition is null");
                throw new ArgumentException("Argument exception in RenditionGetVersion rendition is null");
            }

            if (String.IsNullOrEmpty(rendition.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetVersion rendition.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in RenditionGetVersion rendition.DmsRepositoryName is null");

            }

            if (!EndPointToDriver.ContainsKey(rendition.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetVersion rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
                throw new ArgumentException("Argument exception in RenditionGetVersion rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);

            }

            // The version returned by RenditionGetVersion comes back from this using block after
            // the repository is disposed, in the same way as VersionGetRendition.
            using (IDmsRepository repository = EndPointToRepository(rendition.DmsRepositoryName))
            {
                return repository.RenditionGetVersion(rendition);
            }
        }
        #endregion
    }
}
