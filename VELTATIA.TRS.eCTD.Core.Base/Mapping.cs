namespace VELTATIA.TRS.eCTD.Core.Base
{
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.Common.Core.Logic.Helper;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
    using VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.eCTD.Core.Interface;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using VELTATIA.TRS.WCF.DMS.Repository.Interface;
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using global::Unity;
    using IAttributeMapping = VELTATIA.TRS.Common.Core.Interface.IAttributeMapping;
    using IAttributeValueMapping = VELTATIA.TRS.Common.Core.Interface.IAttributeValueMapping;

    public class Mapping : IMapping
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A new table replaces this one on every LoadAttributeMappings call, and that same table
        /// is returned to the caller.
        /// </summary>
        private Hashtable _eCTDMappings = null;

        /// <summary>
        /// Join uses this separator. It is replaced by the RepeatingAttributeSeparator app setting
        /// when that setting is non-empty.
        /// </summary>
        private string _repeatingAttributeSeparator = ",";

        // When the value is true, the custom startup code will affect the title of every leaf object
        // that has a mapped title. For instance, if your mappings specify that title will have
        // the same value as the dms object name... if the inheritTitle parameter is true, then the
        // object name will not be set when setting the title. In other words, the object name will
        // be inherited downwards to the title instead of upwards to the object name. By default this
        // property will return false.
        public virtual bool InheritTitle { get; set; } = false;

        // When the value is true, the custom startup code will affect the xlink:href of every leaf object
        // that has a mapped xlink:href. For instance, if your mappings specify that application version
        // will have the same value as the pdf version in the OpenText attribute "custom_attribute_3"...
        // if the inheritXlinkHref parameter is true, then the custom_attribute_3 will not be set when
        // setting the pdf version. If you wish to utilize this parameter, then set this property.
        public virtual bool InheritXlinkHRef { get; set; } = false;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IElnerenCategory> ElnerenCategoryLogic { get; set; }

        [Dependency]
        public Func<ElnerenUtility> ElnerenUtilityLogic { get; set; }

        [Dependency]
        public Func<IDmsMetaRepository> DmsMetaRepositoryFunc { get; set; }
        public IDmsMetaRepository GetDmsMetaRepository() { return DmsMetaRepositoryFunc(); }

        [Dependency]
        public Func<IFileObject> FileObjectInstance { get; set; }
        private IFileObject _fileObject = null;
        /// <summary>
        /// Keeping one file object instance for this Mapping object
        /// instead of making new instance for every leaf
        /// </summary>
        protected IFileObject FileObjectLogic
        {
            get
            {
                // The instance is created on first use and reused for every leaf. It stays null
                // when no factory was injected.
                if (_fileObject == null && FileObjectInstance != null)
                {
                    _fileObject = FileObjectInstance();
                }
                return _fileObject;
            }
        }

        [Dependency]
        public Func<AttributeMapping> GetAttributeMapping { get; set; }

        public bool IgnoreUnderscores { get; set; }

        public bool BypassICHNamingChecking { get; set; }

        /// <summary>
        /// This holds the Config Collection object which is needed to decide weather
        /// Country Code should be Inserted in Folder name
        /// </summary>
        public CollectionBase ConfigCollection { get; set; }

        #region LoadAttributeMappings
        /// <summary>
        /// This method takes a list of attribute mappings loaded from the mapping configuration
        /// file (XML attribute mappings) OR REGION TABLES IN THE DATABASE
        /// and a DmsVolume object and returns a Hashtable of mapped attributes for the specified
        /// volume.
        /// </summary>
        /// <param name="aMapList"></param>
        /// <param name="dmsFile"></param>
        /// <returns></returns>
        public virtual Hashtable LoadAttributeMappings(CollectionBase aMapList, DmsFile dmsFile)
        {
            this._eCTDMappings = new Hashtable();
            var serviceHelper = GetServiceHelper();
            var nativeType = dmsFile.NativeType;
            var dmsVolume = dmsFile.Volume;
            var volumeType = dmsVolume.Name;

            var dmsType = serviceHelper.DmsManager.GetDriverName(dmsFile.DmsRepositoryName);
            bool IsOpenTextMultiType = false;
            var multipleTypes = new string[] { };
            // For OpenText, the native type can list several types separated by ';'. For example,
            // "a;b" makes a mapping match on either "a" or "b". A single type is still compared
            // exactly.
            if (dmsType == "OpenText" && !string.IsNullOrEmpty(nativeType))
            {
                multipleTypes = nativeType.Split(';');
                if (multipleTypes != null && multipleTypes.Length > 1)
                {
                    IsOpenTextMultiType = true;
                }
            }

            var repeatingAttributeSeparator = System.Configuration.ConfigurationManager.AppSettings["RepeatingAttributeSeparator"];
            if (!StringHelper.IsNullOrEmpty(repeatingAttributeSeparator))
            {
                _repeatingAttributeSeparator = repeatingAttributeSeparator;
            }
            // The file's attributes are loaded at most once per call and shared by every
            // direct-attribute mapping.
            IList<DmsAttributeInfo> lst = null;

            // Only mappings whose ProductKey is 1 are considered.
            foreach (var aMap in aMapList.Cast<IAttributeMapping>().Where(x => (x.DataModel.ProductKey - 1) == 0))
            {
                object value = string.Empty;

                if (aMap.DataModel.MapType == 1 || aMap.DataModel.MapType == 2)
                {
                    // A mapping applies when its Dms equals the driver name and its Volume is
                    // "[All]" or the volume name. Both comparisons ignore case.
                    if (StringHelper.Equals(aMap.DataModel.Dms, dmsType, true)
                        && (StringHelper.Equals(aMap.DataModel.Volume, "[All]", true)
                        || StringHelper.Equals(aMap.DataModel.Volume, volumeType, true)))
                    {
                        bool VolumeIsSubType = false;
                        // With Inherit set, a volume that is a subtype of the mapping's DocType
                        // also matches when the doc type differs from the native type.
                        if (Convert.ToBoolean(aMap.DataModel.Inherit))
                        {
                            using (var dmsMetaRepository = serviceHelper.GetDmsMetaRepository())
                            {
                                VolumeIsSubType = dmsMetaRepository.VolumeIsSubType(dmsVolume, nativeType,
                                                                        aMap.DataModel.DocType);
                            }
                        }

                        // DmsAttrType 1 means the mapping holds a query. A failing query is logged
                        // and yields an empty value.
                        if (aMap.DataModel.DmsAttrType == 1)
                        {
                            var query = aMap.DataModel.DmsAttr;
                            try
                            {
                                // The query is lower-cased so that GetDQLValue's lower-case
                                // pattern also accepts "SELECT ... FROM ...".
                                value = GetDQLValue(dmsVolume, query.ToLower(), dmsFile);
                            }
                            catch (Exception e)
                            {
                                Log.Error("The query "+ query + " is invalid in Attribte Mapping", e);
                                value = string.Empty;
                            }
                        }
                        else if (aMap.DataModel.DmsAttrType == 0)
                        {
                            if ((IsOpenTextMultiType ?
                            multipleTypes.Any(item => item == aMap.DataModel.DocType) : aMap.DataModel.DocType == nativeType)
                                                    || VolumeIsSubType)
                            {
                                try
                                {
                                    // Attributes already present on the file are preferred. The
                                    // repository is queried only when the file has none.
                                    if (lst == null)
                                    {
                                        if (dmsFile?.Attributes != null && dmsFile.Attributes.Count > 0)
                                        {
                                            lst = dmsFile.Attributes;
                                        }
                                        else {
                                            using (IDmsMetaRepository dmsMetaRoutine = serviceHelper.GetDmsMetaRepository())
                                            {
                                                lst = dmsMetaRoutine.FileGetAttributes(dmsFile).OfType<DmsAttributeInfo>().ToList();
                                            }
                                        }
                                    }
                                  
                                    var temp = aMap.GetValue(lst);
                                    // An empty result becomes null here and then an empty string
                                    // further down, so no key is stored for it.
                                    value = temp.Any() ? temp : null;
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                    // A failure skips this mapping entirely, and no key is added
                                    // for it.
                                    continue;
                                }

                                // WE ONLY RETURN THE FIRST INSTANCE OF AN ATTRIBUTE form value mapping table
                                string strVal = string.Empty;

                                // Only the first element of a multi-valued attribute is matched
                                // against the value-mapping table. For example, ["A","B"] is
                                // looked up as "A".
                                if (value != null && (value.GetType().IsArray || value is IEnumerable<object>))
                                {
                                    if (value.GetType().IsArray)
                                    {
                                        var tempArray = value as object[];

                                        if (tempArray.Length != 0)
                                        {
                                            strVal = Convert.ToString(tempArray[0]);
                                        }
                                    }
                                    else if (value is IEnumerable<object>)
                                    {
                                        try
                                        {
                                            if ((value as IEnumerable<object>).Any())
                                            {
                                                strVal = (value as IEnumerable<object>).First().ToString();
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            if (Log.IsErrorEnabled) Log.Error(e);
                                        }
                                    }
                                }
                                else
                                {
                                    strVal = value?.ToString();
                                }

                                foreach (IAttributeValueMapping aValueMap in aMap.ValueMappingList)
                                {
                                    // Entries with MapKey 0 are skipped. The first matching entry
                                    // replaces the whole value, including all values of a
                                    // multi-valued attribute, with its VelvovoValue.
                                    if (aValueMap.DataModel.MapKey == 0)
                                    {
                                        continue;
                                    }
                                    else if (StringHelper.Equals(strVal, aValueMap.DataModel.DmsValue, false, true))
                                    {
                                        value = aValueMap.DataModel.VelvovoValue;
                                        break;
                                    }
                                }
                            }
                        }

                        if (value == null)
                        {
                            value = string.Empty;
                        }

                        // The first mapping that produces a stored value for an VelvovoAttr wins, and
                        // later mappings for that key are ignored. The order of aMapList therefore
                        // matters.
                        if (!_eCTDMappings.ContainsKey(aMap.DataModel.VelvovoAttr))
                        {
                            // Several values are joined into one string. A single non-empty value
                            // is stored unwrapped. Empty arrays and empty single values store
                            // nothing.
                            if (value.GetType().IsArray)
                            {
                                var tempArray = value as object[];
                                if (tempArray.Length > 1)
                                {
                                    var joinedValue = Join(tempArray);
                                    this._eCTDMappings.Add(aMap.DataModel.VelvovoAttr, joinedValue);
                                }
                                else if (tempArray.Length == 1 && !StringHelper.IsNullOrEmpty(Convert.ToString(tempArray[0])))
                                {
                                    this._eCTDMappings.Add(aMap.DataModel.VelvovoAttr, tempArray[0]);
                                }
                            }
                            else if (value is IEnumerable<object>)
                            {
                                try
                                {
                                    if ((value as IEnumerable<object>).Any())
                                    {
                                        var temp = value as IEnumerable<object>;
                                        if (temp.Count() > 1)
                                        {
                                            var joinedValue = Join((temp as List<object>).ToArray());
                                            this._eCTDMappings.Add(aMap.DataModel.VelvovoAttr, joinedValue);
                                        }
                                        else if (temp.Count() == 1 && !StringHelper.IsNullOrEmpty(Convert.ToString(temp.First())))
                                        {
                                            this._eCTDMappings.Add(aMap.DataModel.VelvovoAttr, temp.First());
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    if (Log.IsErrorEnabled) Log.Error(e);
                                }
                            }
                            else
                            {
                                // Empty values are never stored, so a missing key means "no
                                // value".
                                if (!StringHelper.IsNullOrEmpty(value.ToString()))
                                {
                                    this._eCTDMappings.Add(aMap.DataModel.VelvovoAttr, value);
                                }
                            }
                        }
                    }
                }
            }

            return this._eCTDMappings;
        }

        private string GetDQLValue(DmsVolume dmsVolume, string strQuery, DmsFile dmsFile)
        {
            string dqlValue = string.Empty;
            // Only the exact form "select <word> from <word>" is run. Any other query returns an
            // empty string without touching the repository.
            string dmsDqlRegEx = @"^select \w+ from \w+$";
            System.Text.RegularExpressions.Regex queryRegEx = new System.Text.RegularExpressions.Regex(dmsDqlRegEx);
            if (queryRegEx.IsMatch(strQuery))
            {
                // For example, "select title from dm_document" becomes "select title from
                // dm_document where r_object_id = '<id>'". Any quote in the id is doubled so it
                // stays inside the literal.
                string dql = strQuery + " where r_object_id = '" + Convert.ToString(dmsFile.ObjectID).Replace("'", "''") + "'";
                    using (IDmsMetaRepository dqlExecutor = this.GetDmsMetaRepository())
                    {
                        var dt = dqlExecutor.ExecuteQuery(dmsVolume.DmsRepositoryName, dmsVolume, dql);
                        // Only the first column of the first row is used. No rows gives an empty
                        // string.
                        dqlValue = dt?.Rows.Count > 0 ? (dt?.Rows[0]?.ItemArray?.FirstOrDefault()?.ToString() ?? string.Empty) : string.Empty;
                    }
            }
            return dqlValue;
        }

        /// <summary>
        /// This method returns the study id
        /// </summary>
        /// <param name="eCTDMappings"></param>
        /// <returns></returns>
        public virtual string StudyID(Hashtable eCTDMappings)
        {
            return GetMappingValue(eCTDMappings, "study-id");
        }
        /// <summary>
        /// This method returns the study title
        /// </summary>
        /// <param name="eCTDMappings"></param>
        /// <returns></returns>
        public virtual string StudyTitle(Hashtable eCTDMappings)
        {
            return GetMappingValue(eCTDMappings, "study-title");
        }

        #endregion

        private string GetMappingValue(Hashtable eCTDMappings, string attributeName)
        {
            // While InheritXlinkHRef is set, this returns an empty string for every attribute,
            // whatever the table holds.
            if (StringHelper.IsNullOrEmpty(attributeName) || InheritXlinkHRef) return string.Empty;

            if (eCTDMappings[attributeName] == null || eCTDMappings[attributeName].ToString() == string.Empty)
                return string.Empty;


            string val = eCTDMappings[attributeName].ToString();

            return val;
        }

        /// <summary>
        /// This method uses the provided Hashtable of mapped attributes to map the main leaf
        /// file object's title and href. The title is set to the main leaf file's name by default
        /// and the href is set to the main leaf's existing href.
        /// </summary>
        /// <returns></returns>
        public virtual bool UpdateFileWithMappedValues(ref ILeafObject mainLeaf,
                                   Hashtable eCTDMapppings,
                                   Action<ILeafObject, string> MoveFileToHref)
        {
            // A null table returns false and leaves the leaf unchanged.
            if (eCTDMapppings == null)
            {
                return false;
            }

            var saveStatus = false;
            try
            {
                object[] arr = null;

                foreach (DictionaryEntry item in eCTDMapppings)
                {
                    // Array values are applied one element at a time, so the last element wins for
                    // title and version.
                    if (item.Value.GetType().IsArray)
                    {
                        arr = item.Value as object[];
                    }
                    else
                    {
                        //making single element array incase of no array at all;
                        arr = new object[] { item.Value };
                    }

                    foreach (var iter in arr)
                    {
                        // A null element throws here. The catch below then stops all remaining
                        // entries, but changes already made to the leaf are kept.
                        string val = iter.ToString();

                        switch (item.Key.ToString())
                        {
                            case "title":
                                if (InheritTitle)
                                {
                                    // This skips only the title. Other mapped attributes are still
                                    // applied.
                                    continue;
                                }
                                // An empty value keeps the existing name.
                                mainLeaf.Name = (string.IsNullOrEmpty(val)) ? mainLeaf.Name : FileObjectLogic.RemoveInvalidXMLCharacters(val.ToString(), 512);
                                saveStatus = true;
                                break;
                            case "application-version":
                                mainLeaf.ApplicationVersion = (string.IsNullOrEmpty(val)) ? mainLeaf.ApplicationVersion : val;

                                if (!string.IsNullOrEmpty(mainLeaf.ApplicationVersion))
                                {
                                    // The "PDF " prefix is removed before the check, and exactly
                                    // three characters are required. For example, "PDF 1.6" sets
                                    // CompiledPdfVersion to "1.6", while "1.7.1" is rejected by
                                    // the length test.
                                    string pattern = @"1.[4-7]";
                                    string txt = mainLeaf.ApplicationVersion.Replace("PDF ", "");

                                    System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                    if (rgx.IsMatch(txt) && txt.Length == 3)
                                    {
                                        mainLeaf.CompiledPdfVersion = txt;
                                    }
                                }
                                
                                saveStatus = true;
                                break;
                            case "filename":
                                // Nothing is renamed while InheritXlinkHRef is set or the mapped
                                // value is empty.
                                if (val.ToString() != string.Empty && !InheritXlinkHRef)
                                {
                                    var origHRef = mainLeaf.HRef;
                                    var extension = VELTATIA.TRS.Common.Win.IO.Path.GetExtension(origHRef); //contains "."
                                    var filename = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(origHRef);
                                    var dosExtension = String.Empty;
                                    var dmsVolume = GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(mainLeaf.FileObject.FullName);
                                    // The leading dot is dropped, so ".pdf" becomes "pdf". This is
                                    // needed because the format table is keyed without the dot.
                                    extension = extension.Substring(1,extension.Length-1);
                                    //information mapping contains Format Tables as DOS not contains "."
                                    using (IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
                                    {
                                        dosExtension = dmsMetaRepository.VolumeContentType2DosExt(dmsVolume, extension);
                                    }

                                    // When the content type has no DOS extension, the file's own
                                    // extension is kept.
                                    if (string.IsNullOrEmpty(dosExtension))
                                    {
                                        dosExtension = extension;
                                    }
                                    // The whole file name is limited to 64 characters including
                                    // the dot and extension. For example, "pdf" leaves 60
                                    // characters for the name.
                                    val = new DmsDocumentHelper().FormatTitle(val.ToString(), 64 - (dosExtension.Length + 1), hasExtension: false, ignoreUnderscores: IgnoreUnderscores, configs: ConfigCollection as VELTATIA.TRS.Common.Configuration.Logic.ConfigCollection , enableNamingCheck: !this.BypassICHNamingChecking);
                                    
                                    var newHref = origHRef.Replace(filename, val.ToString() + "." + dosExtension);
                                    // The href is rewritten only when it changes or the leaf has
                                    // no name. The file is moved only for file-system leaves, and
                                    // its database record is updated afterwards.
                                    if (string.Compare(origHRef, newHref, false) != 0 || mainLeaf.Name == string.Empty)
                                    {
                                        mainLeaf.HRef = newHref;
                                        //files in readming list can be imported as content and they will have .file as in extension.
                                        //The below if will create a copy of the imported file with the new name and move the old file
                                        //to relocated-attachment folder as a backup
                                        if (mainLeaf.FileLocator == VELTATIA.TRS.Common.Data.Interface.Enums.FileLocator.FileSystem)
                                        {
                                            MoveFileToHref(mainLeaf, origHRef);
                                            mainLeaf.FileObject?.UpdateDb();
                                        }
                                    }
                                    // The result is true even when the href ended up unchanged.
                                    saveStatus = true;
                                }
                                break;
                        }
                    }

                }
            }
            catch (Exception e) { Log.Error(e); }

            return saveStatus;
        }

        /// <summary>
        /// The ELNEREN form of the mapping: the main leaf is mapped as above; when the file was
        /// renamed, the study file is parsed again from the new name, and the study takes the
        /// leaf's title unless it asks for its default one.
        /// </summary>
        public virtual bool UpdateFileWithMappedValues(Common.ELNEREN.Base.Interface.IElneren elneren,
                                   ref ILeafObject mainLeaf,
                                   Hashtable eCTDMapppings,
                                   ref Common.ELNEREN.Base.Interface.IStudyFile studyFile,
                                   Action<ILeafObject, string> MoveFileToHref)
        {
            string hrefBefore = mainLeaf?.HRef;
            bool saveStatus = UpdateFileWithMappedValues(ref mainLeaf, eCTDMapppings, MoveFileToHref);
            if (!saveStatus || elneren == null) return saveStatus;

            if (studyFile != null && mainLeaf.HRef != hrefBefore)
            {
                studyFile = studyFile.GetStudyFile(VELTATIA.TRS.Common.Win.IO.Path.GetFileName(mainLeaf.HRef), studyFile.RegionName) ?? studyFile;
            }
            elneren.Title = elneren.IsDefaultTitleRequired ? elneren.DefaultTitle : mainLeaf.Name;
            return saveStatus;
        }

        #region UTILITY

        /// <summary>
        /// This method joins the values passed
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public object Join(object[] values)
        {
            // No values give an empty string. A single value is returned as is, not converted to
            // text, and a null single value gives an empty string.
            if (values.Length == 0)
            {
                return string.Empty;
            }

            if (values.Length == 1)
            {
                if (values[0] == null)
                {
                    return string.Empty;
                }
                return values[0];
            }

            // With two or more values, each is converted to text, with null becoming empty, and
            // joined. For example, ["A","B"] with "," gives "A,B".
            string[] temp = new string[values.Length];

            for (int i = 0; i < values.Length; i++)
            {
                temp[i] = Convert.ToString(values[i]);
            }

            return String.Join(_repeatingAttributeSeparator, temp);
        }
        #endregion
    }
}
