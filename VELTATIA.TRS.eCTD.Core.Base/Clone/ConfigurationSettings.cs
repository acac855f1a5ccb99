/*
 * Holds the configuration for a clone job. Most options are read straight from Job.Options on each
 * access. The DTD versions, target schemas and exclusive-leaf list are computed once and kept in
 * fields. The exclusive-leaf list comes from an XML file in the DMS copy folder named by the job;
 * the file is deleted after a successful load, so the cached list is then the only copy, and
 * AddExclusiveLeaves appends to it. Per-run state also includes the folder ids whose node
 * extensions were converted and a table of regional objects keyed by application id. Folder match
 * scores go to the regional package for Module 1 folders and to the ICH package for all others.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.Job.Interface;
using IJob = VELTATIA.TRS.Job.Interface.IJob;
using log4net;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.eCTD.Core.Base.Clone
{
    using VELTATIA.TRS.eCTD.Core.Interface.Clone;
    using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

    public class ConfigurationSettings : Base.ConfigurationSettings, IConfigurationSettings
    {
        // Static
        private static readonly ILog Log=log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stays null until TargetSchemas is first read, and can remain null afterwards.
        /// </summary>
        private ISchemas _targetSchemas;

        public long ApplicationId
        {
            get { throw new NotImplementedException(); }
        }

        public long SubmissionId
        {
            get { throw new NotImplementedException(); }
        }

        public override IDirectory DmsWorkingApplicationDirectory
        {
            get { throw new NotImplementedException(); }
        }

        public override IDirectory DmsWorkingSubmissionDirectory
        {
            get { throw new NotImplementedException(); }
        }

        public override VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegionDtd ServerRegion
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Maps an application id to its regional object. AddRegionalObject keeps the first object
        /// stored for each id.
        /// </summary>
        private System.Collections.Generic.IDictionary<long, IRegionalObject> _regionalObjectsTable =
            new System.Collections.Generic.Dictionary<long, IRegionalObject>();

        /// <summary>
        /// Holds folder object ids recorded by MarkNodeExtensionConverted. The Contains check
        /// before each add keeps ids unique, and lookups are linear.
        /// </summary>
        private System.Collections.Generic.List<long> _convertedNodeExtensions = null;

        public ConfigurationSettings(IContext context, IJob job)
            : base(context, job)
        {
            _convertedNodeExtensions = new System.Collections.Generic.List<long>();
        }
        
        /// <summary>
        /// The module and ELNEREN retention flags are read from the job options on every access and
        /// are never cached.
        /// </summary>
        public virtual bool IncludeModule1 { get { return Job.Options.RetainM1; } }
        public virtual bool IncludeModule2 { get { return Job.Options.RetainM2; } }
        public virtual bool IncludeModule3 { get { return Job.Options.RetainM3; } }
        public virtual bool IncludeModule4 { get { return Job.Options.RetainM4; } }
        public virtual bool IncludeModule5 { get { return Job.Options.RetainM5; } }
        public virtual bool IncludeElneren { get { return Job.Options.RetainElneren; } }

        protected string _regionalDtdVersion = null;
        /// <summary>
        /// Resolution order is the job option first, then the "RegionalDtdVersion" app setting. A
        /// non-null result is cached. If both are null, the field stays null and the lookup runs
        /// again on the next read.
        /// </summary>
        public override string RegionalDtdVersion
        {
            get
            {
                if (_regionalDtdVersion == null)
                {
                    _regionalDtdVersion = Job.Options.RegionalDtdVersion;
                    if (_regionalDtdVersion == null)
                    {
                        _regionalDtdVersion = ConfigurationManager.AppSettings["RegionalDtdVersion"];
                    }
                }

                return _regionalDtdVersion;
            }
        }

        protected string _ichDtdVersion = null;
        /// <summary>
        /// Uses the same chain as RegionalDtdVersion but ends with a fixed default. For example,
        /// with no job option and no app setting the result is "3.2", so after the first read the
        /// value is never null and is cached.
        /// </summary>
        public override string IchDtdVersion
        {
            get
            {
                if (_ichDtdVersion == null)
                {
                    _ichDtdVersion = Job.Options.IchDtdVersion;
                    if (_ichDtdVersion == null)
                    {
                        _ichDtdVersion = ConfigurationManager.AppSettings["IchDtdVersion"];
                        if (_ichDtdVersion == null) _ichDtdVersion = "3.2";
                    }
                }

                return _ichDtdVersion;
            }
        }

        public virtual ISchemas TargetSchemas
        {
            get
            {
                if (_targetSchemas == null)
                {
                    //always obtain schemas from source application if retain m1, otherwise submission has no schemas set before
                    _targetSchemas = SourceSequence != null || !IncludeModule1 ? 
                        CreateSchemasFunc().GetSchemas(IchDtdVersion, Region, RegionalDtdVersion) : null;
                }

                return _targetSchemas;
            }
        }

        public virtual bool FullPermissions { get { return Job.Options.FullPermissions; } }
        
        public virtual bool StandardizeLinkAndBookmark { get { return Job.Options.StandardizeLinkAndBookmark; } }
        
        public virtual bool ConsolidateSequences { get { return Job.Options.ConsolidateSequences; } }

        /// <summary>
        /// True only when a source sequence exists and the job asks to consolidate sequences.
        /// </summary>
        public virtual bool IsNeedToConsolidateSequences
        {
            get
            {
                if (SourceSequence != null && ConsolidateSequences)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public virtual bool IncrementalClone { get { return Job.Options.IncrementalClone; } }
              
        public virtual string FileExistAction { get { return Job.Options.FileExistAction; } }

        public virtual bool ConvertELNERENToNodeExtension
        {
            // Both conversions require node extensions and retained ELNEREN; otherwise they report
            // false whatever the job option says.
            get { if( NodeExtension && IncludeElneren ) return Job.Options.ConvertELNERENToNodeExtension; else return false; }
        }

        public virtual bool ConvertNodeExtensionToELNEREN
        {
            get { if (NodeExtension && IncludeElneren) return Job.Options.ConvertNodeExtensionToELNEREN; else return false; }
        }

        public virtual bool PreserveLeafID { get { return Job.Options.PreserveLeafID; } }

        private ArrayList _exclusiveLeaves = null;
        /// <summary>
        /// Loads the list once from the temp file named by the job. If the job names no file or the
        /// load fails, an empty list is cached instead, so this getter never returns null.
        /// </summary>
        public virtual ArrayList ExclusiveLeaves
        {
            get
            {
                if (_exclusiveLeaves == null)
                {
                    string exclusiveTmpObjectName = Job.Options.SectionCloneTempFileName;
                    if (exclusiveTmpObjectName != null)
                    {
                        _exclusiveLeaves = GetSectionCloneData(exclusiveTmpObjectName, true);
                    }
                    if (_exclusiveLeaves == null)
                    {
                        _exclusiveLeaves = new ArrayList();
                    }
                }
                return _exclusiveLeaves;
            }
        }

        public virtual void MarkNodeExtensionConverted(long folderObjectId)
        {
            // Records a folder id once; repeated calls for the same id have no effect.
            if (!_convertedNodeExtensions.Contains(folderObjectId)) _convertedNodeExtensions.Add(folderObjectId);
        }

        /// <summary>
        /// Goes through ExclusiveLeaves so the list from the temp file is loaded first. The new id
        /// is then appended to that list rather than to a fresh one, and duplicates are skipped.
        /// </summary>
        public virtual void AddExclusiveLeaves(long leafId)
        {
            var tmp = ExclusiveLeaves;
            if (!tmp.Contains(leafId)) tmp.Add(leafId);
        }

        public virtual bool HasNodeExtensionConverted(long folderObjectId)
        {
            return _convertedNodeExtensions.Contains(folderObjectId);
        }

        /// <summary>
        /// Reads an ArrayList serialized as XML from a file under DmsCopyPath. The result is null
        /// when there is no copy path, the path or file cannot be resolved, the XML does not load,
        /// or any read error occurs. When deleteAfterLoad is set, the file is deleted only after a
        /// non-null load.
        /// </summary>
        private ArrayList GetSectionCloneData(string dataFileName, bool deleteAfterLoad)
        {
            // The document type defaults to "xml". It changes only when the copy path's driver is
            // a vault according to DmsdriverNames.IsTortenexVault.
            VELTATIA.TRS.WCF.DMS.Domain.DocumentType doctype = new VELTATIA.TRS.WCF.DMS.Domain.DocumentType("xml");

            // Fetch the copy file from DMS repository.
            string dmsDriverName = null;
            string prefix = null;
            string path = null;
            if (DmsCopyPath != null && !string.IsNullOrEmpty(DmsCopyPath.FullName))
            {
                try
                {
                    using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        // Splits the copy path's full name into driver name, prefix and path. Only
                        // the driver name and path are used below.
                        dmsMetaRepository.SplitFullName(DmsCopyPath.FullName, out dmsDriverName, out prefix, out path);
                        if (DmsdriverNames.IsTortenexVault(dmsDriverName))
                        {
                            // The path's backslashes become forward slashes before it is used as
                            // the document type, so "a\b" becomes "a/b".
                            doctype =
                                new VELTATIA.TRS.WCF.DMS.Domain.DocumentType(path.Replace('\\', '/'));
                        }
                    }
                }
                catch
                {
                    // Any failure while contacting the metadata repository falls back to the "xml"
                    // document type instead of aborting the load.
                    doctype = new VELTATIA.TRS.WCF.DMS.Domain.DocumentType("xml");
                }
            }



            // This null check comes after the document-type block, which only runs when
            // DmsCopyPath is set.
            if (DmsCopyPath == null) return null;
            IFilePath copyFilePath = DmsCopyPath.Combine(dataFileName, true, doctype);
            if (copyFilePath == null) return null;

            IFile copyFile = GetFileService().Open(this, copyFilePath);

            if (copyFile == null) return null;

            ArrayList returnList = null;
            try
            {
                // Reads the file's local copy with shared read access.
                using (FileStream stream = new FileStream(copyFile.LocalCopy.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    returnList = LoadFromXML(stream, typeof(ArrayList)) as ArrayList;
                    if (returnList != null)
                    {
                        if (deleteAfterLoad)
                        {
                            // A failed delete is only logged, and the loaded list is still
                            // returned.
                            try
                            {
                                copyFile.Delete();
                            }
                            catch (Exception ex)
                            {
                                if (Log.IsErrorEnabled)
                                {
                                    Log.Error("ConfigurationSettings threw exception when delete section temp file: ", ex);
                                }
                            }
                        }
                    }
                    return returnList;
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("ConfigurationSettings threw exception: ", e);
                }
                return null;
            }
        }

        /// <summary>
        /// Any exception from building the serializer or deserializing yields null.
        /// GetSectionCloneData treats that null as "no data", so bad XML never throws here.
        /// </summary>
        private static object LoadFromXML(Stream s, Type t)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(t);
                return serializer.Deserialize(s);
            }
            catch
            {
                return null;
            }
        }

        protected string _region = null;
        /// <summary>
        /// Returns the job region in lower case, so "EU" gives "eu". A null job region gives null.
        /// _region is not assigned in this getter, so unless a derived class sets it, the
        /// lower-casing happens on every read.
        /// </summary>
        public virtual string Region
        {
            get
            {
                if (_region == null)
                {
                    if (Job.Options.Region != null)
                    {
                        return Job.Options.Region.ToLower();
                    }
                }
                return _region;
            }
        }

        /// <summary>
        /// Finds the packages from the raw Job.Options versions and region rather than from the
        /// fallback chains in IchDtdVersion and RegionalDtdVersion. The values are passed with the
        /// job type and the TrimMetadataValues setting.
        /// </summary>
        public override byte FolderGetMatchScore(VELTATIA.TRS.Common.Core.Interface.IFolderObject folder, StringDictionary values)
        {
            byte matchScore = 1; //By default, the score is 1

            bool trimMetadataValues = TrimMetadataValues;

            var ich = CreateAgentApplication().FindIchMefPackage(Job.Options.IchDtdVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IServerMefPackage;
            var region = CreateAgentApplication().FindRegionMefPackage(Job.Options.Region, Job.Options.RegionalDtdVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IServerMefPackage;

            // Module 1 folders are scored by the regional package, and folders in every other
            // module by the ICH package.
            if (folder.Module == VELTATIA.TRS.Common.Data.Interface.Enums.Modules.Module1)
            {
                matchScore = region.EctdRegionDtd.AgentsMatchScore().MatchScore(Job.JobType, folder, values, trimMetadataValues);
            }
            else
            {
                matchScore = ich.EctdIchDtd.AgentsMatchScore().MatchScore(Job.JobType, folder, values, trimMetadataValues);
            }
            return matchScore;
        }

        /// <summary>
        /// The first object stored for an application id is kept; later calls with the same id are
        /// ignored and do not replace it.
        /// </summary>
        public virtual void AddRegionalObject(long applicationId, IRegionalObject regionalObject)
        {
            IRegionalObject tmp;
            if (!_regionalObjectsTable.TryGetValue(applicationId, out tmp))
            {
                _regionalObjectsTable.Add(applicationId, regionalObject);
            }
        }

        /// <summary>
        /// Returns null when no object was stored for the id.
        /// </summary>
        public virtual IRegionalObject GetRegionalObject(long applicationId)
        {
            IRegionalObject regionalObject;
            _regionalObjectsTable.TryGetValue(applicationId, out regionalObject);

            return regionalObject;
        }
    }
}
