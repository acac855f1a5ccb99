/*
 * Holds attribute mappings and turns them into DMS attribute values for a target document. The
 * public overload uses the DMS meta repository to look up the target version's document type and
 * the driver name for its volume's repository. It then builds a subtype check and calls the core
 * method. The core method filters the mappings and produces one DmsAttributeInfo per kept mapping.
 * Static mappings take their value from the leaf or file through GetStaticValue and translate it
 * through the value mappings. Dynamic mappings run a scalar query against the repository name. The
 * internal overload passes nulls, which turns off both the document-type filter and dynamic
 * mappings.
 */
using System;
using System.Collections;
using log4net;
using System.Reflection;

using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Base.Dms;

using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System.Linq;
using IAttributeMapping = VELTATIA.TRS.eCTD.Core.Interface.IAttributeMapping;


namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class AttributeMappingCollection : CollectionBase
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Two routes to the service helper exist: the factory is used by the core method and the
        /// subtype check, and the lazy instance by the public overload's type lookup.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        [global::Unity.Dependency]
        public Func<IAdminNodeGroup> CreateAdminNodeGroup { get; set; }
        [global::Unity.Dependency]
        public Lazy<IServiceHelper> ServiceHelper { get; set; }
        public virtual void Add(IAttributeMapping mapping)
        {
            List.Add(mapping);
        }

        /// <summary>
        /// Mappings are checked in insertion order, and each kept mapping adds one attribute. An
        /// empty collection gives an empty array. Any exception is logged and rethrown.
        /// </summary>
        private DmsAttributeInfo[] GetDmsAttributes(Leaf sourceLeaf, Dms.File sourceFile,
            string targetDriverName, string targetVolumeName, DocumentType targetDocumentType, string endPointName, Func<WCF.DMS.Domain.DocumentType, bool> targetIsSubType)
        {
            try
            {
                using (Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "GetDmsAttributes"))
                {
                    // A single repository serves every dynamic query in this call and is disposed
                    // when the loop ends.
                    using (IDmsMetaRepository dmsRepository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        ArrayList attributes = new ArrayList();

                        if (this.Count > 0)
                        {
                            foreach (IAttributeMapping mapping in this)
                            {
                                #region [Skip]
                                // A mapping is kept only if its product key is 1, it is not a
                                // FromXML mapping, its Dms equals the target driver name, and its
                                // volume is "[All]" or the target volume. All names are compared
                                // with StringHelper.Equals.
                                if (mapping.ProductKey != 1)
                                    continue;

                                if (mapping.MapType == (long)Core.Base.MappingType.FromXML)
                                    continue;

                                if (!StringHelper.Equals(mapping.Dms, targetDriverName, true, true, true))
                                    continue;

                                if (!StringHelper.Equals(mapping.Volume, "[All]", true, true, true) && !StringHelper.Equals(mapping.Volume, targetVolumeName, true, true, true))
                                    continue;
                                #endregion

                                object value = null;

                                if (mapping.DmsAttrType == (int)Common.Data.Interface.Enums.DmsAttributeType.Static)
                                {
                                    #region [Static]
                                    // Static values need a leaf or a file. With neither, the
                                    // mapping is skipped.
                                    if (sourceLeaf == null && sourceFile == null)
                                        continue;

                                    // The document-type filter runs only when a subtype check is
                                    // supplied, which only the public overload does. A mapping
                                    // with an empty document type, or with the target's type,
                                    // applies. A different type applies only if Inherit is nonzero
                                    // and the target is a subtype of it, so mapping type "A"
                                    // against target "B" with Inherit 0 is skipped.
                                    if (targetIsSubType != null)
                                    {
                                        DocumentTypeEx documentTypeEx = new DocumentTypeEx();

                                        if (!documentTypeEx.IsNullOrEmpty(mapping.DocumentType))
                                        {
                                            if (!documentTypeEx.Equals(targetDocumentType, mapping.DocumentType))
                                            {
                                                if (!Convert.ToBoolean(mapping.Inherit))
                                                    continue;

                                                if (!targetIsSubType(mapping.DocumentType))
                                                    continue;
                                            }
                                        }
                                    }

                                    value = GetStaticValue(mapping, sourceLeaf, sourceFile);
                                    // The raw value is replaced by the DMS value of the first
                                    // matching value mapping, or kept as it is if none matches.
                                    value = mapping.ValueMappings.GetDmsValue(value);
                                    #endregion
                                }
                                else if (mapping.DmsAttrType == (int)Common.Data.Interface.Enums.DmsAttributeType.Dynamic)
                                {
                                    #region [Dynamic]
                                    // Dynamic mappings need a repository name. The internal
                                    // overload passes null, so dynamic mappings never produce
                                    // values there.
                                    if (string.IsNullOrEmpty(endPointName))
                                        continue;

                                    // The mapping's DmsAttr string is executed as the scalar
                                    // query.
                                    value = dmsRepository.ExecuteScalar(endPointName, mapping.DmsAttr);
                                    #endregion
                                }

                                // Null values and blank strings add no attribute. The same applies
                                // to mappings whose type is neither static nor dynamic, because
                                // their value stays null.
                                if (value == null || (value is string && StringHelper.IsNullOrEmpty((string)value, true)))
                                    continue;

                                DmsAttributeInfo attr = new DmsAttributeInfo();
                                attr.Editable = true;
                                attr.Name = mapping.DmsAttr;
                                // An object array, as the source-file-attribute case returns for
                                // several values, is used as the value list. Any other value
                                // becomes a one-element list.
                                attr.Values = value is object[] ? (object[])value : new object[] { value };
                                attributes.Add(attr);
                            }
                        }

                        return (DmsAttributeInfo[])attributes.ToArray(typeof(DmsAttributeInfo));
                    }
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled) Log.Error("GetDmsAttributes threw exception: ", e);
                throw;
            }
        }

        /// <summary>
        /// Maps an VELVOVO attribute name to a value from the leaf or the file. Unknown names give
        /// null. Any exception is logged and turned into null, so that mapping is skipped.
        /// </summary>
        protected virtual object GetStaticValue(IAttributeMapping mapping, Interface.Agents.ILeaf leaf, Dms.File file)
        {
            try
            {
                switch (mapping.VELVOVOAttr)
                {
                    case "checksum":
                        // When the leaf is null, each leaf-based case returns null, and that
                        // mapping is later skipped.
                        return leaf?.Checksum;
                    case "xlink:href":
                        return leaf?.HRef;
                    case "ID":
                        return leaf?.Handle?.LeafID;
                    case "modified-file":
                        return leaf?.ModifiedFile;
                    case "xlink:type":
                        return leaf?.XlinkType;
                    case "operation":
                        return leaf?.Operation.ToString();
                    case "title":
                        return leaf?.Title;
                    case "application-version":
                        // Starts with the file's application version, or an empty string without a
                        // file. With a leaf, this is replaced by "PDF " and the leaf's compiled
                        // PDF version. If the leaf has none, the configured Major.Minor is used,
                        // so 1 and 7 give "PDF 1.7". If the config is missing, the string is just
                        // ".", which is too short, and the file value is kept.
                        string ApplicationValue = file == null ? string.Empty : file.ApplicationVersion;

                        if (leaf != null)
                        {
                            string pdfVersion = leaf?.Handle?.CompiledPdfVersion;
                            if (string.IsNullOrEmpty(pdfVersion))
                            {
                                var config = leaf?.Settings as VELTATIA.TRS.eCTD.Core.Base.Compile.ConfigurationSettings;
                                pdfVersion = $"{config?.CompiledPDFVersion?.Major}.{config?.CompiledPDFVersion?.Minor}";
                            }

                            if (pdfVersion.Length > 1)
                                ApplicationValue = "PDF " + pdfVersion;
                        }

                        return ApplicationValue;
                    case "objectid":
                        return file == null ? string.Empty : file.ObjectId;
                    case "source-file-attribute":
                        // Attribute names are compared case-sensitively. Several values are
                        // returned as an object array, one value as a string, and none as an empty
                        // string.
                        DmsAttribute attr = file?.Attributes?.FirstOrDefault(a => a.AttributeType.Name.Equals(mapping.DmsAttr));
                        if (attr == null)
                        {
                            return string.Empty;
                        }
                        else if (attr.Values.Count > 1)
                        {
                            return attr.Values.Cast<object>().ToArray();
                        }
                        return attr.Values.Count > 0 ? attr.Values[0].ToString() : string.Empty;

                    // A registered submission date is preferred, and the job start date in
                    // yyyy-MM-dd form is the fallback. Both are read only when the job's start
                    // date is set; otherwise the result is null even if a registered date exists.
                    case "submission-date":
                        string submissionDate = string.Empty;
                        if (leaf != null)
                        {
                            string registerDate = leaf?.Handle?.Submission?.GetSubmissionDate();
                            if (leaf.Settings.Job.DataModel.StartDate != null)
                            {
                                submissionDate = string.IsNullOrEmpty(registerDate) ? leaf.Settings.Job.DataModel.StartDate.Value.ToString("yyyy-MM-dd") : registerDate;
                            }
                        }
                        if (string.IsNullOrEmpty(submissionDate))
                        {
                            return null;
                        }
                        bool useStringType = false;
                        // When the UseStringTypeOfSubmissionDate setting parses as true, a string
                        // is returned. It is reformatted with the DateTimeFormat setting if the
                        // date parses generally or as yyyyMMdd; if not, or if the setting is
                        // empty, the string is returned unchanged.
                        if (bool.TryParse(AppSettings.Get("UseStringTypeOfSubmissionDate"), out useStringType) && useStringType)
                        {
                            try
                            {
                                string format = System.Configuration.ConfigurationManager.AppSettings["DateTimeFormat"];
                                if (!string.IsNullOrEmpty(format))
                                {
                                    DateTime dateTime;
                                    if (DateTime.TryParse(submissionDate, out dateTime) || DateTime.TryParseExact(submissionDate, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out dateTime))
                                        submissionDate = dateTime.ToString(format);
                                }
                            }
                            catch (Exception ex)
                            {
                                if (Log.IsErrorEnabled)
                                {
                                    Log.Error($"Failed to apply attribute mapping [{mapping.VELVOVOAttr}] for document {file?.FullName}", ex);
                                }
                            }
                            return submissionDate;
                        }                            
                        else
                        {
                            // Otherwise a DateTime is returned, parsed exactly against ISO,
                            // compact yyyyMMdd and the current culture's short date, with or
                            // without its long time pattern. A value matching none of these gives
                            // null.
                            var localDateTimeFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;

                            string[] formats = new string[] { "yyyy-MM-dd", "yyyyMMdd", localDateTimeFormat.ShortDatePattern, $"{localDateTimeFormat.ShortDatePattern} {localDateTimeFormat.LongTimePattern}"};

                            if (DateTime.TryParseExact(submissionDate, formats, null, System.Globalization.DateTimeStyles.None, out DateTime dateValue))
                                return dateValue;
                            return null;
                        }
                        
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error($"Failed to apply attribute mapping [{mapping.VELVOVOAttr}] for document {file?.FullName}", e);
                }

                return null;
            }                
        }

        public DmsAttributeInfo[] GetDmsAttributes(Interface.Agents.ILeaf sourceLeaf, Interface.Dms.IFile sourceFile, DmsVersion targetVersion)
        {
            DmsVolume dmsVolume = targetVersion.Volume;
            DocumentType documentTypeEx = null;
            string endPointName = string.Empty;

            using (Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "GetDmsAttributes - VersionGetDocumentType"))
            {
                // The repository is disposed once the document type and the driver name for the
                // volume's repository are read.
                using (IDmsMetaRepository dmsRepository = ServiceHelper.Value.GetDmsMetaRepository())
                {
                    documentTypeEx = dmsRepository.VersionGetDocumentType(targetVersion);
                    endPointName = dmsRepository.EndPointToDriver[dmsVolume.DmsRepositoryName];
                }
            }

            // If the version has no document type, an empty DocumentType stands in for it.
            if (documentTypeEx == null)
            {
                documentTypeEx = new DocumentType();
            }

            // Each call opens its own repository and asks whether the given type is a subtype of
            // the target's type within the target volume.
            Func<DocumentType, bool> targetIsSubType = dt =>
            {
                using (IDmsMetaRepository dmsRepository = GetServiceHelper().GetDmsMetaRepository())
                {
                    return dmsRepository.VolumeIsSubType(dmsVolume, dt.ToString(), documentTypeEx.ToString());
                }
                
            };

            // The leaf and file are cast to their concrete types. Any other implementation arrives
            // as null, and if both are null, static mappings are skipped.
            DmsAttributeInfo[] result = GetDmsAttributes(sourceLeaf as VELTATIA.TRS.eCTD.Core.Base.Agents.Leaf, sourceFile as VELTATIA.TRS.eCTD.Core.Base.Dms.File,
                endPointName, dmsVolume.Name, documentTypeEx, dmsVolume.DmsRepositoryName, targetIsSubType);

            return result;
        }
        
        /// <summary>
        /// Passing nulls turns off the document-type filter and skips every dynamic mapping.
        /// </summary>
        internal DmsAttributeInfo[] GetDmsAttributes(Leaf sourceLeaf, Dms.File sourceFile, string targetDriverName, string targetVolumeName)
        {
            return GetDmsAttributes(sourceLeaf, sourceFile, targetDriverName, targetVolumeName, null ,null , null);
        }

    }
}
