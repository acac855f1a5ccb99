/*
 * Forwards volume-level operations (searches, type and extension lookups, access checks, and
 * document, folder and rendition creation) to a backend repository chosen by the volume's
 * DmsRepositoryName. Every method here runs the same sequence. It rejects a null volume, then a
 * null or empty repository name, then a name that EndPointToDriver does not contain. It then
 * obtains an IDmsRepository from EndPointToRepository, makes the one matching call on it, and
 * disposes it when the using block ends. A failed check is logged through Log at error level only
 * when that level is enabled, and is always thrown as ArgumentException.
 */
using System.Collections.Generic;
using System;
using System.IO;
using log4net;

using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository
    {
        #region DmsMetaRepository items

        /// <summary>
        /// Runs a single-attribute comparison search on the volume's backend and returns the
        /// matching versions as the repository builds them. This method does not inspect
        /// attributeType, comparisonOperator or value; they reach the repository unchanged, so the
        /// repository sets the rules for them.
        /// </summary>
        public IList<DmsVersion> VolumeSearchWithOperator(DmsVolume volume, string nativeDocType, AttributeType attributeType, ComparisonOperator comparisonOperator, string value)
        {
            // This check must come first, because every later step reads volume.DmsRepositoryName.
            // On a null volume that read would raise NullReferenceException instead of the
            // ArgumentException thrown here. The thrown type is the base ArgumentException, so a
            // caller that catches only ArgumentNullException will not see it.
            if (volume == null)
            {
                // The guard skips building and writing the message when error logging is off. The
                // throw below runs either way, so the logging configuration never changes control
                // flow.
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeSearchWithOperator volume is null");
                throw new ArgumentException("Argument exception in VolumeSearchWithOperator volume is null");
            }

            // This branch covers both null and empty names, so a name of "" fails here and is
            // never looked up in the map. A whitespace-only name such as " " passes this test and
            // is decided by the lookup below.
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeSearchWithOperator volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeSearchWithOperator volume.DmsRepositoryName is null");
            }

            // The keys of EndPointToDriver form the set of repository names this method accepts,
            // and EndPointToRepository is only reached with a name that map contains. For example,
            // a volume named "Archive" with no such key produces a log line and an exception
            // message that both end "is unknown: Archive".
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeSearchWithOperator volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeSearchWithOperator volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The repository call's value is computed first, then Dispose runs, then the value is
            // returned. If the backend throws, the using block still disposes the handle before
            // the exception propagates to the caller.
            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeSearchWithOperator(volume,
                                            nativeDocType,
                                           attributeType,
                                           comparisonOperator,
                                           value);
            }
        }

        /// <summary>
        /// Multi-condition search that returns document info rather than versions. searchConditions
        /// and displayMode pass through untouched, so this layer accepts a null or empty condition
        /// list and leaves its meaning to the repository.
        /// </summary>
        public IList<DmsDocumentInfo> VolumeSearch(DmsVolume volume,
                             string nativeDocType,
                             IList<SearchCondition> searchConditions,
                             DisplayMode displayMode)
        {

            // Keep the order of the checks: null volume, then empty name, then unknown name. Each
            // later check dereferences or looks up what the earlier one proved present.
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeSearch volume is null");
                throw new ArgumentException("Argument exception in VolumeSearch volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeSearch volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeSearch volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeSearch volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeSearch volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // Only the list reference leaves this method; the repository call that fills it has
            // finished before the handle is disposed.
            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeSearch(volume,
                                               nativeDocType,
                                               searchConditions,
                                               displayMode);
            }
        }

        /// <summary>
        /// Maps a file extension to content types on the volume's backend. The result is a list, so
        /// a caller should handle zero, one or several entries. dosExtension is not checked here.
        /// </summary>
        public IList<string> VolumeDosExt2ContentType(DmsVolume volume, string dosExtension)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeDosExt2ContentType volume is null");
                throw new ArgumentException("Argument exception in VolumeDosExt2ContentType volume is null");
            }

            // An empty name fails here with the text "is null" in both the log and the exception,
            // because the branch does not tell null from empty.
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeDosExt2ContentType volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeDosExt2ContentType volume.DmsRepositoryName is null");
            }

            // The log text and the exception text come from the same concatenation, so the logged
            // line and the thrown message match exactly, which makes it easy to pair a log entry
            // with a caught exception.
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeDosExt2ContentType volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeDosExt2ContentType volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeDosExt2ContentType(volume, dosExtension);
            }
        }

        /// <summary>
        /// Works in the reverse direction of VolumeDosExt2ContentType: one content type goes in and
        /// a single extension string comes out. The string comes straight from the repository, so
        /// the repository decides whether an unmapped type yields null, an empty string or an
        /// exception.
        /// </summary>
        public string VolumeContentType2DosExt(DmsVolume volume, string contentType)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeContentType2DosExt volume is null");
                throw new ArgumentException("Argument exception in VolumeContentType2DosExt volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeContentType2DosExt volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeContentType2DosExt volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeContentType2DosExt volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeContentType2DosExt volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeContentType2DosExt(volume, contentType);
            }
        }

        /// <summary>
        /// Returns attribute names for a native document type as plain strings. VolumeGetAttributes
        /// below takes the same inputs but returns AttributeType values.
        /// </summary>
        public IList<string> VolumeGetAttributeList(DmsVolume volume, string nativeDocType)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetAttributeList volume is null");
                throw new ArgumentException("Argument exception in VolumeGetAttributeList volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetAttributeList volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetAttributeList volume.DmsRepositoryName is null");
            }

            // If a name is removed from EndPointToDriver while a caller still holds a volume
            // naming it, calls like this one fail here with the unknown-name ArgumentException
            // instead of reaching any repository.
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetAttributeList volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetAttributeList volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetAttributeList(volume, nativeDocType);
            }
        }

        /// <summary>
        /// Reports whether docType counts as a subtype of superType as the repository judges it.
        /// The bool comes entirely from the repository; this method adds only the volume checks,
        /// and neither type string is checked.
        /// </summary>
        public bool VolumeIsSubType(DmsVolume volume, string docType, string superType)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeIsSubType volume is null");
                throw new ArgumentException("Argument exception in VolumeIsSubType volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeIsSubType volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeIsSubType volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeIsSubType volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeIsSubType volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // There is no result caching, so asking the same question twice makes two repository
            // calls, each with its own acquire-and-dispose cycle.
            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeIsSubType(volume, docType, superType);
            }
        }

        /// <summary>
        /// Asks the backend to produce a PDF rendition for objectID and returns nothing, so success
        /// shows only as the absence of an exception. Repository exceptions propagate after the
        /// using block has disposed the handle.
        /// </summary>
        public void VolumeCreatePDFRendition(DmsVolume volume, string objectID)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeCreatePDFRendition volume is null");
                throw new ArgumentException("Argument exception in VolumeCreatePDFRendition volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeCreatePDFRendition volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeCreatePDFRendition volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeCreatePDFRendition volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeCreatePDFRendition volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                repository.VolumeCreatePDFRendition(volume, objectID);
            }
        }

        /// <summary>
        /// Returns the backend's default document type for the given dmsType string. dmsType is not
        /// checked here, so empty or unknown values are handled by the repository.
        /// </summary>
        public string VolumeGetDefaultDocTypeForDmsObject(DmsVolume volume, string dmsType)
        {

            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetDefaultDocTypeForDmsObject volume is null");
                throw new ArgumentException("Argument exception in VolumeGetDefaultDocTypeForDmsObject volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetDefaultDocTypeForDmsObject volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetDefaultDocTypeForDmsObject volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetDefaultDocTypeForDmsObject volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetDefaultDocTypeForDmsObject volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetDefaultDocTypeForDmsObject(volume, dmsType);
            }
        }

        /// <summary>
        /// Access check for one object. Invalid volume arguments throw before the repository is
        /// asked, so a false result can only come from the repository itself and never stands for a
        /// bad volume.
        /// </summary>
        public bool VolumeHasAccess(DmsVolume volume, string objectID)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeHasAccess volume is null");
                throw new ArgumentException("Argument exception in VolumeHasAccess volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeHasAccess volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeHasAccess volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeHasAccess volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeHasAccess volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeHasAccess(volume, objectID);
            }
        }

        /// <summary>
        /// Creates a document at fullName with the given documentType and returns the repository's
        /// DmsDocument. This layer does no existence or duplicate check, so a name already in use
        /// is handled by the repository.
        /// </summary>
        public DmsDocument VolumeCreateDocument(DmsVolume volume, string fullName, DocumentType documentType)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeCreateDocument volume is null");
                throw new ArgumentException("Argument exception in VolumeCreateDocument volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeCreateDocument volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeCreateDocument volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeCreateDocument volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeCreateDocument volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeCreateDocument(volume, fullName, documentType);
            }
        }

        /// <summary>
        /// Creates a rendition from the content in bw, forwarding attributes, nextVersion and
        /// contentType unchanged. This method does not read, rewind or dispose bw itself, so the
        /// stream's position and lifetime stay with the caller and with whatever the repository
        /// does with it.
        /// </summary>
        public DmsRendition VolumeCreateRendition(DmsVolume volume, string fullPath, DocumentType documentType,
                                             IList<DmsAttribute> attributes, NextVersion nextVersion,
                                               System.IO.Stream bw, ContentType contentType)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeCreateRendition volume is null");
                throw new ArgumentException("Argument exception in VolumeCreateRendition volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeCreateRendition volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeCreateRendition volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeCreateRendition volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeCreateRendition volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The full seven-argument call runs inside the using block, so the repository receives
            // bw while its own handle is still undisposed.
            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeCreateRendition(volume, fullPath, documentType, attributes,
                                                        nextVersion, bw, contentType);
            }
        }

        /// <summary>
        /// Looks up one folder by path on the volume. The path is passed as given, with no
        /// normalisation of separators or case at this layer.
        /// </summary>
        public DmsFolder VolumeSelectSingleFolder(DmsVolume volume, string path)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeSelectSingleFolder volume is null");
                throw new ArgumentException("Argument exception in VolumeSelectSingleFolder volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeSelectSingleFolder volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeSelectSingleFolder volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeSelectSingleFolder volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeSelectSingleFolder volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeSelectSingleFolder(volume, path);
            }
        }

        /// <summary>
        /// Fetches a document by initialID. Nothing here inspects the result, so the repository
        /// decides whether an unknown ID yields null or an exception.
        /// </summary>
        public DmsDocument VolumeGetDmsDocument(DmsVolume volume, string initialID)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetDmsDocument volume is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsDocument volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetDmsDocument volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsDocument volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetDmsDocument volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetDmsDocument volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetDmsDocument(volume, initialID);
            }
        }

        /// <summary>
        /// Typed counterpart of VolumeGetAttributeList: it takes the same volume and nativeDocType
        /// inputs and returns AttributeType values.
        /// </summary>
        public IList<AttributeType> VolumeGetAttributes(DmsVolume volume, string nativeDocType)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetAttributes volume is null");
                throw new ArgumentException("Argument exception in VolumeGetAttributes volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetAttributes volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetAttributes volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetAttributes volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetAttributes volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetAttributes(volume, nativeDocType);
            }
        }

        /// <summary>
        /// Takes only the volume, so the volume checks are the only validation. The list of
        /// document types comes back exactly as the repository returns it.
        /// </summary>
        public IList<DocumentType> VolumeGetDocumentTypes(DmsVolume volume)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetDocumentTypes volume is null");
                throw new ArgumentException("Argument exception in VolumeGetDocumentTypes volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetDocumentTypes volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetDocumentTypes volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetDocumentTypes volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetDocumentTypes volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetDocumentTypes(volume);
            }
        }

        /// <summary>
        /// Returns the volume's base name as reported by the backend rather than read from the
        /// DmsVolume object. The only property this method reads from volume is DmsRepositoryName.
        /// </summary>
        public string VolumeGetVolumeBaseName(DmsVolume volume)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetVolumeBaseName volume is null");
                throw new ArgumentException("Argument exception in VolumeGetVolumeBaseName volume is null");
            }

            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetVolumeBaseName volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetVolumeBaseName volume.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeGetVolumeBaseName volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetVolumeBaseName volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The string is obtained from the repository, then the handle is disposed, and only
            // then does the value reach the caller.
            using (IDmsRepository repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetVolumeBaseName(volume);
            }
        }

        #endregion
    }
}
