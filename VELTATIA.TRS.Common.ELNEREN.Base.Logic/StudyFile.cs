/*
 * Parses and builds study file names of up to four parts joined by a configured separator: study
 * id, file tag, site id and remainder. It also lists the study files under a DMS folder.
 * InitializeStudyFile rewrites the name according to the StudyFileFormat given at construction.
 * ParseStudyFile then splits the result and passes the parts to the StudyID, FileTag/ServerFileTag
 * and SiteID/ServerSiteId setters, which normalise the CRF and SP tags. Unity injects the factory
 * delegates. CreateStudyFile is how GetStudyFile and GetFiles produce new instances, and the
 * separator is read from configuration on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using Unity;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Globalization;
using VELTATIA.TRS.Common.Win.IO;
using FileInfo = VELTATIA.TRS.Common.Win.IO.FileInfo;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public class StudyFile : IStudyFile
    {
        #region Functions pointers

        /// <summary>
        /// These injected factories are invoked on every use, so ElnerenSeperator, the tag and site
        /// setters and the listing methods need them set before they run.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IConfig> GetConfigService { get; set; }
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper.ElnerenUtility> GetElnerenUtility { get; set; }
        /// <summary>
        /// Builds a new study file from a name, a format and a region. Its arguments line up with
        /// the three-argument constructor.
        /// </summary>
        [global::Unity.Dependency]
        public Func<string, StudyFileFormat, string, IStudyFile> CreateStudyFile { get; set; }
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.IServiceHelper> GetServiceHelper { get; set; }
        #endregion

        #region Fields

        /// <summary>
        /// The backing fields start empty, so the setters' checks against String.Empty hold before
        /// anything is parsed.
        /// </summary>
        private DmsFile dmsfile;
        private string fileName = string.Empty;
        private string serverFileTag = string.Empty;
        private string fileTag = string.Empty;
        private string fullFileName = string.Empty;
        private string regionName = string.Empty;
        private string serverSiteId = string.Empty;
        private string siteID = string.Empty;
        private string elnerenSeperator = string.Empty;
        private string studyID = string.Empty;

        #endregion

        #region Constructors
        /// <summary>
        /// With this constructor FileName stays empty, so InitializeStudyFile returns at once for
        /// such instances.
        /// </summary>
        [global::Unity.InjectionConstructor]
        public StudyFile()
        {

        }

        /// <summary>
        /// Only stores the values; parsing happens in InitializeStudyFile. RegionName is set here
        /// because the SP tag mapping checks for "US".
        /// </summary>
        public StudyFile(String strFileName, StudyFileFormat studyFileFormat, String region)
        {
            this.FileName = strFileName;
            this.RegionName = region;
            this._FileFormat = studyFileFormat;
        }

        private StudyFileFormat _FileFormat { get; set; }

        /// <summary>
        /// Unity runs this after construction. It rewrites a copy of the name per format and parses
        /// the result, leaving FileName itself unchanged.
        /// </summary>
        [global::Unity.InjectionMethod]
        public void InitializeStudyFile()
        {
            if (string.IsNullOrEmpty(this.FileName)) return;
            var oldFileName = this.FileName;
            var newFileName = this.FileName;
            //Initial from store encoding.
            switch (this._FileFormat)
            {
                // Encoding prefixes the literal "StudyID" and the separator. With "_",
                // "CRF_803_P020" becomes "StudyID_CRF_803_P020".
                case StudyFileFormat.Encoding:
                    newFileName = "StudyID" + this.ElnerenSeperator + newFileName;
                    break;
                case StudyFileFormat.Decoding:
                    // Decoding keeps part 0 as the site id and keeps part 3, dropping parts 1 and
                    // 2. With "_", "803_a_b_P020" becomes "StudyID_case-report-forms_803_P020". A
                    // name with no separator leaves part 1 null, so the site id stays empty.
                    var arrFileName = this.SplitString(oldFileName, this.ElnerenSeperator);
                    var serverSiteID = "";
                    if (arrFileName[1] != null) { serverSiteID = (arrFileName[0]); }
                    newFileName = string.Format("{0}{1}case-report-forms{1}{2}{1}{3}", "StudyID", this.ElnerenSeperator,
                                                             serverSiteID, arrFileName[3]);
                    break;
                case StudyFileFormat.DisplayCRF:
                    // DisplayCRF drops part 0 and inserts "CRF" after part 1. With "_",
                    // "x_KA1_803_P020" becomes "KA1_CRF_803_P020". DisplaySP does the same with
                    // "SP".
                    arrFileName = this.SplitString(oldFileName, this.ElnerenSeperator);
                    newFileName = string.Format("{0}{1}CRF{1}{2}{1}{3}", arrFileName[1], this.ElnerenSeperator,
                        arrFileName[2], arrFileName[3]);

                    break;
                case StudyFileFormat.DisplaySP:
                    arrFileName = this.SplitString(oldFileName, this.ElnerenSeperator);
                    newFileName = string.Format("{0}{1}SP{1}{2}{1}{3}", arrFileName[1], this.ElnerenSeperator,
                        arrFileName[2], arrFileName[3]);

                    break;
            }
            // Formats with no case here, such as Display, are parsed unchanged.
            this.ParseStudyFile(newFileName);
        }

        #endregion 

        #region Properties
        public DmsFile DmsFile
        {
            get { return this.dmsfile; }
            set { this.dmsfile = value; }
        }
        public String FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }
        /// <summary>
        /// Null is ignored. "SP" in any case becomes "subject-profiles" only when RegionName is
        /// "US". Every other value except CRF, including SP outside the US, is stored as given with
        /// no validity check.
        /// </summary>
        public String ServerFileTag
        {
            get { return serverFileTag; }
            set
            {
                if (value == null)
                    return;

                // CRF maps to "case-report-forms"; other values are handled by the branches below.
                if (String.Compare(value, "CRF", true, CultureInfo.InvariantCulture) == 0)
                {
                    serverFileTag = "case-report-forms";
                }

                else if ((String.Compare(value, "SP", true, CultureInfo.InvariantCulture) == 0) && this.RegionName == "US")
                {
                    serverFileTag = "subject-profiles";
                }
                else
                    serverFileTag = value;
            }
        }

        /// <summary>
        /// Null is ignored. "CRF" first writes "case-report-forms". Then "SP" in the US writes
        /// "subject-profiles". Any other value replaces the tag only when IsValidFileTag accepts it
        /// for the region.
        /// </summary>
        public String FileTag
        {
            get { return fileTag; }
            set
            {
                if (value == null)
                    return;

                if (String.Compare(value, "CRF", true, CultureInfo.InvariantCulture) == 0)
                {
                    fileTag = "case-report-forms";
                }

                if ((String.Compare(value, "SP", true, CultureInfo.InvariantCulture) == 0) && this.RegionName == "US")
                {
                    fileTag = "subject-profiles";
                }
                else if (this.GetElnerenUtility().IsValidFileTag(value, RegionName))
                {
                    fileTag = value;
                }
            }
        }
        public String FullFileName
        {
            get { return this.fullFileName; }
            set { this.fullFileName = value; }
        }
        public String RegionName
        {
            get { return regionName; }
            set { regionName = value; }
        }
        /// <summary>
        /// Ignored for null or while ServerFileTag is empty, so ServerFileTag must be set first.
        /// The value is stored only for the two mapped tags. A value that IsValidSiteID rejects is
        /// formatted by FormatSiteID into the field that SiteID returns.
        /// </summary>
        public String ServerSiteId
        {
            get { return serverSiteId; }
            set
            {
                if (value == null)
                    return;
                if (ServerFileTag == String.Empty)
                    return;
                if (ServerFileTag == "case-report-forms" || ServerFileTag == "subject-profiles")
                {
                    serverSiteId = value;
                }
                if (!GetElnerenUtility().IsValidSiteID(value))
                {
                    siteID = GetElnerenUtility().FormatSiteID(value);
                }
            }
        }
        /// <summary>
        /// Follows the same rules against FileTag. Null and an empty FileTag are ignored, and the
        /// value is stored only for the two mapped tags. Whatever the tag, a value that
        /// IsValidSiteID rejects is replaced by its FormatSiteID form.
        /// </summary>
        public String SiteID
        {
            get { return siteID; }
            set
            {
                if (value == null)
                    return;
                if (FileTag == String.Empty)
                    return;
                if (FileTag == "case-report-forms" || FileTag == "subject-profiles")
                {
                    siteID = value;
                }
                if (!GetElnerenUtility().IsValidSiteID(value))
                {
                    siteID = GetElnerenUtility().FormatSiteID(value);
                }
            }
        }
        public String ElnerenSeperator
        {
            // Lazily read from config "Elneren Seperator"/"Active"; if missing it stays empty and is
            // looked up again on every call.
            get
            {
                if (String.IsNullOrEmpty(elnerenSeperator))
                {
                    IConfig config = GetConfigService().GetConfig("Elneren Seperator", "Active");
                    if (config != null)
                    {
                        elnerenSeperator = config.StringValue;
                    }
                }
                return elnerenSeperator;
            }
            set { elnerenSeperator = value; }
        }
        /// <summary>
        /// Every value passes through FormatTitle with 56 and false before it is stored, so the
        /// getter may not return exactly what was set.
        /// </summary>
        public String StudyID
        {
            get { return studyID; }
            set
            {
                
                studyID = new VELTATIA.TRS.Common.Core.Logic.Helper.DmsDocumentHelper().FormatTitle(value, 56, false);
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Chooses the display format by a case-insensitive prefix. With "_", "crf_803_P020" gives
        /// DisplayCRF, "SP_..." gives DisplaySP, and anything else gives Display. The new file has
        /// no DmsFile and takes the given region.
        /// </summary>
        public IStudyFile GetStudyFile(string fileName, string region)
        {
            IStudyFile studyFile;
            if (this.IsCRFFile(fileName))
            {
                studyFile = this.CreateStudyFile(fileName, StudyFileFormat.DisplayCRF, region);
            }
            else if (this.IsSPFile(fileName))
            {
                studyFile = this.CreateStudyFile(fileName, StudyFileFormat.DisplaySP, region);
            }
            else
            {
                studyFile = this.CreateStudyFile(fileName, StudyFileFormat.Display, region);
            }
            studyFile.DmsFile = null;
            studyFile.RegionName = region;
            return studyFile;
        }

        /// <summary>
        /// Parses the DMS object's Name without its content type, then attaches the object. A null
        /// dmsfile throws before anything is created.
        /// </summary>
        public IStudyFile GetStudyFile(DmsFile dmsfile, string region)
        {
            IStudyFile studyFile;
            var parentDirectoryName = dmsfile.Name;
            studyFile = this.GetStudyFile(parentDirectoryName, region);
            studyFile.DmsFile = dmsfile;
            return studyFile;
        }

        /// <summary>
        /// Returns an empty list when the path maps to no DMS volume or folder. The repository is
        /// disposed at the end of the using block, after the list has been fully built.
        /// </summary>
        public IEnumerable<IStudyFile> GetStudyFiles(String strStudyPath, StudyFileFormat studyFileFormat, String region)
        {
            IEnumerable<IStudyFile> lstStudyFile = new List<IStudyFile>();
            // run in using block to setup possible proxy client connection
            var serviceHelper = this.GetServiceHelper();
            using (var repo = serviceHelper.GetDmsMetaRepository())
            {
                DmsVolume volume = serviceHelper.DmsManager.GetDmsVolumeFromFullPath(strStudyPath);
                if (volume != null)
                {
                    string volumeName;
                    string drive;
                    string strFolder;
                    repo.SplitFullName(strStudyPath, out volumeName, out drive, out strFolder);
                    DmsFolder folder = repo.VolumeGetDmsFolder(volume, strFolder);
                    if (folder != null)
                    {
                        var children = repo.FolderGetChildren(folder);
                        var strStudyID = folder.Name;
                        // The walk starts at level 1, so files sitting directly in the study
                        // folder never take a site id from a folder name. The study folder's name
                        // becomes every file's study id.
                        lstStudyFile = this.GetFiles(repo, children, 1, strStudyID, studyFileFormat, region, folder.Name);
                    }
                }
            }
            return lstStudyFile;

        }

        /// <summary>
        /// Walks the DMS tree depth first, appending each subfolder's files before moving on. Each
        /// file is created from "Name.ContentType", and ParseStudyFile cuts that back at the first
        /// dot. A CRF or SP file in folder 803 under the study folder is at level 2 and gets SiteID
        /// "803".
        /// </summary>
        private IList<IStudyFile> GetFiles(VELTATIA.TRS.WCF.DMS.Repository.Interface.IDmsMetaRepository repo, IEnumerable<VELTATIA.TRS.WCF.DMS.Domain.DmsObject> children, int level, string strStudyID, StudyFileFormat studyFileFormat, string region, string parentDirectoryName)
        {
            IList<IStudyFile> lstStudyFile = new List<IStudyFile>();
            foreach (DmsObject item in children)
            {
                if (item is DmsFolder)
                {
                    var subChildren = repo.FolderGetChildren(item as DmsFolder);
                    IList<IStudyFile> studyFiles = this.GetFiles(repo, subChildren, level + 1, strStudyID, studyFileFormat, region, item.Name);
                    if (studyFiles.Any())
                        lstStudyFile = lstStudyFile.Concat(studyFiles).ToList();
                }
                else
                {
                    DmsFile dmsFile = item as DmsFile;
                    IStudyFile studyFile = this.CreateStudyFile(dmsFile.Name + '.' + dmsFile.ContentType, studyFileFormat, region);
                    studyFile.DmsFile = dmsFile;
                    studyFile.FullFileName = dmsFile.FullPath;
                    studyFile.RegionName = region;
                    // Overwrites the study id that ParseStudyFile took from the file name.
                    studyFile.StudyID = strStudyID;

                    // The folder name is applied only below the top level and only for the two
                    // mapped tags. The SiteID setter still applies its own checks.
                    if (level > 1 && (studyFile.FileTag == "case-report-forms" || studyFile.FileTag == "subject-profiles"))
                    {
                        studyFile.SiteID = parentDirectoryName;
                    }
                    lstStudyFile.Add(studyFile);
                }
            }
            return lstStudyFile;
        }

        /// <summary>
        /// Does the same walk over local file system paths instead of the DMS repository. Each file
        /// takes its site id from the name of the directory that contains it.
        /// </summary>
        private IList<IStudyFile> GetFiles(string[] files, int level, string strStudyID, StudyFileFormat studyFileFormat, string region)
        {
            IList<IStudyFile> lstStudyFile = new List<IStudyFile>();
            foreach (var item in files)
            {
                if (System.IO.Directory.Exists(item))
                {
                    GetFiles(System.IO.Directory.GetFileSystemEntries(item), level + 1, strStudyID, studyFileFormat, region);
                }
                else
                {
                    FileInfo objfile = new FileInfo(item);
                    IStudyFile studyFile = this.CreateStudyFile(objfile.Name, studyFileFormat, region);

                    studyFile.FullFileName = objfile.FullName;
                    studyFile.RegionName = region;
                    var parentDirectoryName = objfile.Directory;
                    studyFile.StudyID = strStudyID;

                    if (level > 1 &&
                        (studyFile.FileTag == "case-report-forms" ||
                         studyFile.FileTag == "subject-profiles"))
                    {
                        studyFile.SiteID = parentDirectoryName.Name;
                    }
                    lstStudyFile.Add(studyFile);
                }
            }
            return lstStudyFile;
        }

        #endregion
        /// <summary>
        /// Both prefix checks ignore case and include the separator, so "crf_..." matches when the
        /// separator is "_". Reading ElnerenSeperator may trigger a config lookup.
        /// </summary>
        public bool IsCRFFile(string fileName)
        {
            return fileName.StartsWith("CRF" + this.ElnerenSeperator, true, CultureInfo.InvariantCulture);
        }
        public bool IsSPFile(string fileName)
        {
            return fileName.StartsWith("SP" + this.ElnerenSeperator, true, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// File Name (for example: KA777013_SP_803_P020.pdf) 
        /// or directory name (for example: KA777013_case-report-forms_803)
        /// </summary>
        /// <param name="strFileName"></param>
        public void ParseStudyFile(string strFileName)
        {
            // Cuts everything from the first dot, so "KA1_SP_803_P020.pdf" parses as
            // "KA1_SP_803_P020". A dot at position 0 is left in place.
            int pos = strFileName.IndexOf(".");
            if (pos > 0)
            {
                strFileName = strFileName.Substring(0, pos);
            }

            // With "_" as the separator this yields ["KA1", "SP", "803", "P020"].
            string[] arrFileName = this.SplitString(strFileName, this.ElnerenSeperator);

            // A name with no separator leaves part 1 null, and then nothing is set.
            if (arrFileName[1] == null)
            {
                return;
            }

            StudyID = arrFileName[0];
            // The tag is lowercased first. If setting FileTag throws, for example from the utility
            // call, the tag goes to ServerFileTag instead.
            try
            {
                FileTag = arrFileName[1].ToLower();
            }
            catch
            {
                ServerFileTag = arrFileName[1].ToLower();
            }
            // The site setters run after the tags because both return early while their tag is
            // empty. A missing third part is null and is ignored.
            SiteID = arrFileName[2];
            ServerSiteId = arrFileName[2];

        }

        /// <summary>
        /// Splits at the first three separators into four slots, with the remainder in the last
        /// slot; unused slots stay null. With "_", "a_b" gives ["a", "b", null, null] and
        /// "a_b_c_d_e" gives ["a", "b", "c", "d_e"].
        /// </summary>
        public String[] SplitString(String str, string seperator)
        {
            string strTmp = str;
            String[] arrReturn = new String[4];
            int nPos = 0;
            for (int i = 0; i < 3; i++)
            {
                nPos = strTmp.IndexOf(seperator);
                if (nPos == -1)
                {
                    arrReturn[i] = strTmp;
                    return arrReturn;
                }
                else
                {
                    arrReturn[i] = strTmp.Substring(0, nPos);
                    strTmp = strTmp.Substring(nPos + seperator.Length);
                }
            }
            arrReturn[3] = strTmp;
            return arrReturn;
        }
    }
}
