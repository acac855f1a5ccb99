/*
 * Builds and reads the R022 index XML: leaves of a submission become RegistrationDossierDocDetails
 * entries, either as a serialized object merged into the loaded document (CreateLeafElement via
 * CustomizedProcessLeaf) or streamed through an XmlWriter (the two WithXmlReader methods, both
 * feeding WriteDossierDocDetailsContent). File content is found by turning a local temp path into
 * a DMS volume and relative path. It is then either embedded as Base64 in DocCopyBinaryText or,
 * when PDF binaries are excluded, stored as a DMS rendition while the element stays empty.
 * ExtractAllPdfsFromIndexFile reverses this: it maps document codes to template leaf paths and
 * writes the decoded Base64 content back as renditions. Injected delegates supply processors,
 * metadata, paths, directories and the service helper, and static tables hold element names,
 * prefixes and namespace URIs.
 */
#region NAMESPACE

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base.Compile;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Unity;
using DmsRendition = VELTATIA.TRS.WCF.DMS.Domain.DmsRendition;
using File = System.IO.File;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using TempFile = VELTATIA.TRS.WCF.DMS.Utilities.TempFile;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IProperty = VELTATIA.TRS.Common.Data.Interface.IProperty;
using Path = VELTATIA.TRS.Common.Win.IO.Path;

#endregion

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    /// <summary>
    /// Settings and Handle are not declared here and come from the base type: Handle is the
    /// underlying System.Xml document that CreateLeafElement edits, and Settings supplies job
    /// options, context and the target document type and version.
    /// </summary>
    public class IndexR022XmlDocument : XmlDocument, IIndexR022XmlDocument
    {

        #region Fields

        /// <summary>
        /// One logger for the type, used for LoadIndexXml warnings, GetContentType errors and the
        /// DMS timing scopes.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Cache for MetaData, filled on the first read once GetMetaData is set.
        /// </summary>
        private IMetaData _metaData;
        /// <summary>
        /// Cache for DocumentProcessor; it stays null until the getter first runs.
        /// </summary>
        private VELTATIA.TRS.eCTD.Core.Interface.Compile.IDocumentProcessor _documentProcessor = null;

        /// <summary>
        /// Factory injected by the Unity container through the Dependency attribute;
        /// DocumentProcessor calls it with Settings.Context.
        /// </summary>
        [Dependency]
        public Func<IContext, VELTATIA.TRS.eCTD.Core.Interface.Compile.IDocumentProcessor> CreateDocumentProcessorWithContext { get; set; }

        /// <summary>
        /// Delegate to get <code>IServiceHelper</code>.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// If DocumentProcessor is not set, this will create one to use.
        /// </summary>
        public VELTATIA.TRS.eCTD.Core.Interface.Compile.IDocumentProcessor DocumentProcessor
        {
            get
            {
                // Created lazily on first read and reused afterwards; the factory must be injected
                // before that read, because the getter calls it without a null check.
                if (_documentProcessor == null)
                    _documentProcessor = CreateDocumentProcessorWithContext(Settings.Context);
                return _documentProcessor;
            }
        }

        /// <summary>
        /// Delegate to get <code>IMetaData<code />.
        /// </summary>
        [Dependency]
        public Func<IMetaData> GetMetaData { get; set; }

        /// <summary>
        /// If MetaData is not set, this will create one using GetMetaData.
        /// </summary>
        public virtual IMetaData MetaData
        {
            get
            {
                // Unlike DocumentProcessor, a missing delegate gives null instead of a failure,
                // and the next read tries again because the cache is still empty.
                if (_metaData == null && GetMetaData != null)
                    _metaData = GetMetaData();
                return _metaData;
            }
        }

        /// <summary>
        /// Delegate to create a <code>IFilePath</code> given a path.
        /// </summary>
        [Dependency]
        public Func<string, IFilePath> CreateFilePathWith1Params { get; set; }

        /// <summary>
        /// Delegate to create a <code>IDirectory<code />.
        /// </summary>
        [Dependency]
        public Func<IDirectory> CreateDirectory { get; set; }

        /// <summary>
        /// Builds a DMS directory path from a destination string; GenerateDocCopyBinaryText uses it
        /// to root rendition folders at the job's destination.
        /// </summary>
        [Dependency]
        public Func<string, IDirectoryPath> CreateDmsDirectoryPath { get; set; }
        /// <summary>
        /// Delegate to create a <code>ILeafProperty<code />.
        /// </summary>
        [Dependency]
        public Func<ILeafProperty> LeafPropertyFunc { get; set; }

        /// <summary>
        /// Alias for the inherited Settings. The write paths cast it to the compile-layer
        /// IConfigurationSettings, so the assigned object must implement that interface as well.
        /// </summary>
        public IConfigurationSettings ConfiguationSettings
        {
            get { return Settings; }
            set { Settings = value; }
        }
        
        /// <summary>
        /// Child templates for node groups. GetCodeToLeafPath descends into the one whose
        /// ParentTemplateNodeID matches a nodetype element's templatenodeid, so callers fill this
        /// list before extraction; while it is empty, only the leaf paths of the top template are
        /// read.
        /// </summary>
        public List<IEctdTemplate> ichNodeGroupTemplate = new List<IEctdTemplate>();
        #endregion

        /// <summary>
        /// Wraps an already loaded document through the base constructor. No delegate is set here,
        /// so they must be assigned afterwards, by the container or the caller, before any method
        /// that uses them runs.
        /// </summary>
        public IndexR022XmlDocument(System.Xml.XmlDocument xmlDocument) : base(xmlDocument)
        {

        }

        #region Methods

        /// <summary>
        /// Builds the serializable entry object for one leaf, which CreateLeafElement then
        /// serializes. Property reads are null-propagated, so a leaf without a handle gives an
        /// entry with null text fields. Submission and Operation are read directly and must be
        /// present.
        /// </summary>
        public virtual object CustomizedProcessLeaf(ILeaf leaf, string tmpPath, bool excludePdfBinaries)
        {
            var obj = leaf.Handle?.Property;

            // When binaries are excluded, DocName comes from the handle's xlinkHref instead of the
            // DocName property. GetValue is called here without a default, unlike in the writer
            // methods.
            var leafElement = new RegistrationDossierDocDetailsElement
            {
                RegistrationFileIndicator = obj?.GetValue(FileIndProperty)?.ToString(),
                DocId = obj?.GetValue(DocIdProperty)?.ToString(),
                DocName = (excludePdfBinaries ? leaf.Handle?.xlinkHref : obj?.GetValue(DocNameProperty))?.ToString(),
                DrugRegistrationDocCode = obj?.GetValue(RegDocCodeProperty)?.ToString(),
                DrugRegistrationDocName = obj?.GetValue(RegDocNameProperty)?.ToString(),
                DrugRegistrationFileCode = obj?.GetValue(RegFileCodeProperty)?.ToString(),
                DrugRegistrationFileName = obj?.GetValue(RegFileNameProperty)?.ToString(),
                DocCreationDate = obj?.GetValue(CreationDateProperty)?.ToString(),
                DocValidityDate = obj?.GetValue(ValidityDateProperty)?.ToString(),
                BusinessEntityName = obj?.GetValue(BusEntityNameProperty)?.ToString(),
                AnyDetails = obj?.GetValue(AnyDetailsProperty)?.ToString(),
                SubmissionSequence= leaf.Submission.Name,
                OperationAtribute=leaf.Operation.ToString()
            };
            // Checksum and algorithm entries are added only when binaries are excluded, the case
            // where the content goes to a rendition. CreateLeafElement later renames both elements
            // to DrugAttributeEnumText.
            if (excludePdfBinaries)
            {
                string checkSum = leaf.Checksum;
                if (!string.IsNullOrEmpty(checkSum))
                {
                    // The kind name CHECKSUMM lets this entry be told apart from the algorithm
                    // entry after both are renamed to the same element name.
                    leafElement.DrugAttributeEnumTextCheckSum = new DrugAttributeEnum()
                    {
                        Value = checkSum,
                        DrugAttributeKindEnumCode = string.Empty,
                        AttributeKindName = AttributeKindNameChecksum,
                    };
                }
                
                // The algorithm name is upper-cased, so a lower-case name on the leaf appears in
                // capitals in the index.
                string checkSumType = leaf.ChecksumType;
                if (!string.IsNullOrEmpty(checkSum))
                {
                    leafElement.DrugAttributeEnumTextCheckSumType = new DrugAttributeEnum
                    {
                        Value = checkSumType.ToUpper(),
                        DrugAttributeKindEnumCode = string.Empty,
                        AttributeKindName = AttributeKindNameCheck_Alg
                    };
                }
            }

            // The as cast gives null for any result that is not an IList of EAEUProperties. In
            // that case the attribute list below is left empty rather than absent.
            var listEaeu = LeafPropertyFunc().GetDocumentDetail(obj) as IList<EAEUProperties>;
            leafElement.DrugAttributeEnumText = new List<DrugAttributeEnum>();

            if (listEaeu != null)
            {
                // Each attribute item maps one to one: AttEnumText becomes the text, and
                // AttKindEnumCode and AttKindName become the kind code and kind name.
                foreach (var item in listEaeu)
                    leafElement.DrugAttributeEnumText.Add(new DrugAttributeEnum { Value = item.AttEnumText, DrugAttributeKindEnumCode = item.AttKindEnumCode, AttributeKindName = item.AttKindName });
            }

            // Fills DocCopyBinaryText by fetching the file from the DMS. When binaries are
            // excluded, it also stores the file as a rendition as a side effect.
            GenerateDocCopyBinaryText(leaf, leafElement, tmpPath, excludePdfBinaries);

            return leafElement;
        }

        /// <summary>
        /// This function is used for both a new R022 file and when inserting into an existing R022 file.
        /// </summary>
        public virtual void CustomizedProcessLeafWithXmlReader(ILeaf leaf, string leafTmpPath, XmlWriter xwriter, BaseCompiler compiler)
        {
            // Streams one entry straight to xwriter instead of building an object, so large Base64
            // content does not have to be held in memory. Three parallel tables drive it: nameList
            // fixes the output order, nameSpaceDict gives each name's prefix, and dict gives its
            // text. Every name in nameList must be a key in both dictionaries, or the lookups
            // throw KeyNotFoundException.
            var obj = leaf.Handle?.Property;

            // Checksum and algorithm use compound keys such as DrugAttributeEnumText;CHECKSUMM.
            // That gives them their own slots beside the plain attribute key, while the writer
            // still recognises them by the DrugAttributeEnumText prefix. DocName and
            // DrugRegistrationDocCode come before DocCopyBinaryText, which is the order
            // ExtractAllPdfsFromIndexFile needs when it reads the file back.
            var nameList = new List<string>
            {
                RegistrationFileIndicator,
                DocId,
                DocName,
                DrugRegistrationDocCode,
                DrugRegistrationDocName,
                DrugRegistrationFileCode,
                DrugRegistrationFileName,
                DocCreationDate,
                DocValidityDate,
                BusinessEntityName,
                DrugAttributeEnumText + ";" + AttributeKindNameChecksum,
                DrugAttributeEnumText + ";" + AttributeKindNameCheck_Alg,
                DrugAttributeEnumText,
                DocCopyBinaryText,
                AnyDetails,
                SubmissionSequence,
                OperationAtribute
            };

            var nameSpaceDict = new Dictionary<string, string>
            {
                {RegistrationFileIndicator, HcsdoPreNS},
                {DocId, CsdoPreNS},
                {DocName, CsdoPreNS},
                {DrugRegistrationDocCode, HcsdoPreNS},
                {DrugRegistrationDocName, HcsdoPreNS},
                {DrugRegistrationFileCode, HcsdoPreNS},
                {DrugRegistrationFileName, HcsdoPreNS},
                {DocCreationDate, CsdoPreNS},
                {DocValidityDate, CsdoPreNS},
                {BusinessEntityName, CsdoPreNS},
                {DrugAttributeEnumText + ";" + AttributeKindNameChecksum, HcsdoPreNS},
                {DrugAttributeEnumText + ";" + AttributeKindNameCheck_Alg, HcsdoPreNS},
                {DrugAttributeEnumText, HcsdoPreNS},
                {DocCopyBinaryText, HcsdoPreNS},
                {AnyDetails, CsdoPreNS},
                {SubmissionSequence, HcsdoPreNS},
                {OperationAtribute, HcsdoPreNS}
            };

            // The four generated entries hold empty placeholders, because
            // WriteDossierDocDetailsContent produces their content rather than taking it from leaf
            // properties. A missing property falls back to the string.Empty default passed to
            // GetValue.
            var dict = new Dictionary<string, string>
            {
                {
                    RegistrationFileIndicator,
                    obj?.GetValue(FileIndProperty, string.Empty)?.ToString()
                },
                {DocId, obj?.GetValue(DocIdProperty, string.Empty)?.ToString()},
                {
                    DocName, obj?.GetValue(DocNameProperty, string.Empty)?.ToString()
                },
                {
                    DrugRegistrationDocCode,
                    obj?.GetValue(RegDocCodeProperty, string.Empty)?.ToString()
                },
                {
                    DrugRegistrationDocName,
                    obj?.GetValue(RegDocNameProperty, string.Empty)?.ToString()
                },
                {
                    DrugRegistrationFileCode,
                    obj?.GetValue(RegFileCodeProperty, string.Empty)?.ToString()
                },
                {
                    DrugRegistrationFileName,
                    obj?.GetValue(RegFileNameProperty, string.Empty)?.ToString()
                },
                {
                    DocCreationDate,
                    obj?.GetValue(CreationDateProperty, string.Empty)?.ToString()
                },
                {DocValidityDate, obj?.GetValue(ValidityDateProperty, string.Empty)?.ToString()},
                {
                    BusinessEntityName,
                    obj?.GetValue(BusEntityNameProperty, string.Empty)?.ToString()
                },
                {DrugAttributeEnumText + ";" + AttributeKindNameChecksum, string.Empty },
                {DrugAttributeEnumText + ";" + AttributeKindNameCheck_Alg, string.Empty },
                {DrugAttributeEnumText, string.Empty},
                {DocCopyBinaryText, string.Empty},
                {
                    AnyDetails,
                    obj?.GetValue(AnyDetailsProperty, string.Empty)?.ToString()
                },
                {
                    SubmissionSequence, leaf.Submission.Name
                },
                {OperationAtribute, leaf.Operation.ToString() }
            };

            // Opens the wrapper element. The URI comes from R022PreNSNamespaceDict, so the hccdo
            // prefix always binds to the same namespace.
            xwriter.WriteStartElement(HccdoPreNS, RegistrationDossierDocDetails, R022PreNSNamespaceDict[HccdoPreNS]);

            foreach (var nameAndNameSpace in nameList)
            {
                var value = dict[nameAndNameSpace];
                // When binaries are excluded, the leaf's href replaces the DocName property value
                // for this element.
                if (string.Equals(nameAndNameSpace, DocName) && Settings.Job.Options.ExcludePdfBinaries)
                {
                    value = leaf.HRef;
                }
                // IndexOf greater than zero requires a semicolon after the first character, so
                // only the compound keys get in here. Their value becomes kind;data, for example
                // CHECK_ALG;SHA256 from a leaf checksum type of sha256, and the writer splits it
                // again at the semicolon.
                if (nameAndNameSpace.IndexOf(';')>0 && nameAndNameSpace.StartsWith(DrugAttributeEnumText))
                {
                    string[] elements = nameAndNameSpace.Split(new char[] { ';' });
                    if (elements[1] == AttributeKindNameChecksum)
                    {
                        value = AttributeKindNameChecksum + ";" + leaf.Checksum;
                    }
                    else if (elements[1] == AttributeKindNameCheck_Alg)
                    {
                        value = AttributeKindNameCheck_Alg + ";" + leaf.ChecksumType.ToUpper();
                    }
                }

                // An empty value drops its element entirely. The two exempt names have generated
                // content and are always visited. Compound checksum keys are never empty after the
                // step above, because the value starts with the kind name, so they always reach
                // the writer; it emits them only when binaries are excluded.
                if (string.IsNullOrEmpty(value) && !string.Equals(nameAndNameSpace, DrugAttributeEnumText) && !string.Equals(nameAndNameSpace, DocCopyBinaryText))
                    continue;
                WriteDossierDocDetailsContent(nameAndNameSpace, nameSpaceDict[nameAndNameSpace], value, obj, xwriter, leaf, leafTmpPath, compiler);
            }

            xwriter.WriteEndElement();
        }

        /// <summary>
        /// This function is used only for deleted leaf - don't copy file to DMS
        /// </summary>
        public virtual void CustomizedProcessLeafDeletedWithXmlReader(ILeaf leaf, string leafTmpPath, XmlWriter xwriter, BaseCompiler compiler)
        {
            // Writes a reduced entry for a deleted leaf: six identifying fields, with no
            // attributes or binary, so no DMS file is read and no rendition is made. The exemption
            // check below names keys that are not in this list, so every empty value here is
            // skipped.
            var obj = leaf.Handle?.Property;

            var nameList = new List<string>
            {
                RegistrationFileIndicator,
                DocId,
                DrugRegistrationDocCode,
                DocCreationDate,
                SubmissionSequence,
                OperationAtribute
            };

            var nameSpaceDict = new Dictionary<string, string>
            {
                {RegistrationFileIndicator, HcsdoPreNS},
                {DocId, CsdoPreNS},
                {DrugRegistrationDocCode, HcsdoPreNS},
                {DocCreationDate, CsdoPreNS},
                {SubmissionSequence, HcsdoPreNS},
                {OperationAtribute, HcsdoPreNS}
            };

            var dict = new Dictionary<string, string>
            {
                {
                    RegistrationFileIndicator,
                    obj?.GetValue(FileIndProperty, string.Empty)?.ToString()
                },
                {DocId, obj?.GetValue(DocIdProperty, string.Empty)?.ToString()},
                {
                    DrugRegistrationDocCode,
                    obj?.GetValue(RegDocCodeProperty, string.Empty)?.ToString()
                },
                {
                    DocCreationDate,
                    obj?.GetValue(CreationDateProperty, string.Empty)?.ToString()
                },
                {
                    SubmissionSequence, leaf.Submission.Name
                },
                {OperationAtribute, leaf.Operation.ToString() }
            };

            // Uses the same wrapper element and namespace as a full entry, so deleted and full
            // entries share one outer shape.
            xwriter.WriteStartElement(HccdoPreNS, RegistrationDossierDocDetails, R022PreNSNamespaceDict[HccdoPreNS]);

            foreach (var nameAndNameSpace in nameList)
            {
                var value = dict[nameAndNameSpace];

                if (string.IsNullOrEmpty(value) && !string.Equals(nameAndNameSpace, DrugAttributeEnumText) && !string.Equals(nameAndNameSpace, DocCopyBinaryText))
                    continue;

                WriteDossierDocDetailsContent(nameAndNameSpace, nameSpaceDict[nameAndNameSpace], value, obj, xwriter, leaf, leafTmpPath, compiler);
            }

            xwriter.WriteEndElement();
        }

        /// <summary>
        /// This function will write each RegistrationDossierDocDetails element content to R022 file.
        /// </summary>
        private void WriteDossierDocDetailsContent(string name, string nameSpace, string value, IProperty leafProperty, XmlWriter xwriter, ILeaf leaf, string leafTmpPath, BaseCompiler compiler)
        {
            // Dispatches on the name. The plain attribute key writes the property's attribute
            // list, compound keys write one checksum entry, DocCopyBinaryText fetches the file
            // content, and any other name becomes a simple element with value as its text. The
            // nameSpace prefix is used only in that last branch.
            if (string.Equals(name, DrugAttributeEnumText))
            {
                // The list is read again from the leaf property rather than from value, which is
                // always empty for this key. An empty or missing list writes nothing.
                var listEaeu = LeafPropertyFunc().GetDocumentDetail(leafProperty) as IList<EAEUProperties>;
                if (listEaeu != null && listEaeu.Count > 0)
                {
                    foreach (var eAEUDrugAttribute in listEaeu)
                    {
                        xwriter.WriteStartElement(HcsdoPreNS, DrugAttributeEnumText, R022PreNSNamespaceDict[HcsdoPreNS]);
                        // Each attribute is written only when it is non-empty, so an item with
                        // neither gives a bare element that holds only its text.
                        if (!string.IsNullOrEmpty(eAEUDrugAttribute.AttKindEnumCode))
                        {
                            xwriter.WriteAttributeString(nameof(DrugAttributeEnum.DrugAttributeKindEnumCode), eAEUDrugAttribute.AttKindEnumCode);
                        }
                        if (!string.IsNullOrEmpty(eAEUDrugAttribute.AttKindName))
                        {
                            xwriter.WriteAttributeString(AttributeKindName, eAEUDrugAttribute.AttKindName);
                        }

                        xwriter.WriteValue(eAEUDrugAttribute.AttEnumText);

                        xwriter.WriteEndElement();
                    }
                }
            }
            else if (name.StartsWith(DrugAttributeEnumText))
            {
                // Nothing is written unless binaries are excluded, which matches
                // CustomizedProcessLeaf. The value splits into kind and data: CHECK_ALG;SHA256
                // gives AttributeKindName CHECK_ALG with the text SHA256. Only the first two
                // pieces are written.
                if (Settings.Job.Options.ExcludePdfBinaries)
                {
                    string[] elements = value.Split(new char[] { ';' });

                    xwriter.WriteStartElement(HcsdoPreNS, DrugAttributeEnumText, R022PreNSNamespaceDict[HcsdoPreNS]);
                    xwriter.WriteAttributeString(nameof(AttributeKindName), elements[0]);
                    xwriter.WriteValue(elements[1]);

                    xwriter.WriteEndElement();
                }
            }
            else if (string.Equals(name, DocCopyBinaryText))
            {
                xwriter.WriteStartElement(HcsdoPreNS, DocCopyBinaryText, R022PreNSNamespaceDict[HcsdoPreNS]);

                // The media type is the extension that GetContentType returns with no application,
                // written as *. followed by that extension.
                var extension = GetContentType(leaf.Handle, null);

                xwriter.WriteAttributeString("mediaTypeCode", "*." + extension);

                // Separators are normalised first, so the volume lookup and the IndexOf search
                // below compare paths written the same way.
                string leafTmpPath1 = leafTmpPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                DmsVolume volume = GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(leafTmpPath1);
                if (volume != null)
                {
                    using (var repository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        string ext = Path.GetExtension(leafTmpPath1).Replace(".", "");
                        string volumePath = volume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                        string tempPath1 = leafTmpPath1.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                        // The relative path is whatever follows the volume name inside the full
                        // path. With volume name vol1 and path C:\dms\vol1\sub\a.pdf, IndexOf
                        // gives 7 and the substring starts at 11, which yields \sub\a.pdf.
                        int  indexOfEqual1 = tempPath1.IndexOf(volumePath);
                        string relativePath = leafTmpPath1.Substring(indexOfEqual1 + volume.Name.Length);
                        
                        var dmsFile = repository.VolumeGetDmsFileFromPath(volume, relativePath, ext);
                        if (dmsFile != null)
                        {
                            string tmpFilePath;
                            // The DMS extension is appended to the temp name when it is missing,
                            // so the fetched copy carries the extension of the requested content.
                            using (var tempFile = new TempFile())
                            {
                                tmpFilePath = tempFile.FullName;
                                if (!tmpFilePath.EndsWith("." + ext))
                                {
                                    tmpFilePath = tmpFilePath + "." + ext;
                                }
                                repository.FileGetFileWithContentType(dmsFile, ext, tmpFilePath);


                                using (var tmpFileStream = new FileStream(tmpFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    // Embedding streams the file in 8192-byte chunks into Base64
                                    // text, so memory use does not grow with file size. Flush then
                                    // pushes the encoded text to the writer's output.
                                    if (!Settings.Job.Options.ExcludePdfBinaries)
                                    {
                                        byte[] buffer2 = new byte[8192];
                                        int count2 = 0;
                                        while ((count2 = tmpFileStream.Read(buffer2, 0, buffer2.Length)) > 0)
                                        {
                                            xwriter.WriteBase64(buffer2, 0, count2);
                                        }
                                        xwriter.Flush();
                                    }
                                    else
                                    {
                                        // When binaries are excluded, the element is written empty
                                        // and the file goes to a rendition instead. That rendition
                                        // sits in the directory at ApplicationPath combined with
                                        // SourceSubmissionName and is named by the leaf href, or
                                        // by an empty string when the href is empty.
                                        xwriter.WriteValue(string.Empty);
                                        var compilerConfiguration = (VELTATIA.TRS.eCTD.Core.Interface.Compile.IConfigurationSettings)ConfiguationSettings;

                                        IDirectoryPath destination = ((IConfigurationSettings)compilerConfiguration).ApplicationPath.Combine(compilerConfiguration.SourceSubmissionName);

                                        var compilerDirectory = this.CreateDirectory().Create(compilerConfiguration, destination).Handle;
                                        string fileHref = string.IsNullOrEmpty(leaf.HRef) ? string.Empty : leaf.HRef;

                                        // The rendition reads the freshly opened stream from its
                                        // start. It has to run here, before the using block closes
                                        // the stream.
                                        var rendition = repository.FolderCreateRenditionWithStream(compilerDirectory, tmpFileStream, fileHref, Settings.TargetDocumentType, Settings.TargetVersion);
                                        var file = leaf.File?.DmsFile;
                                        if (rendition != null && file != null)
                                        {
                                            // Attributes are copied only when the rendition was
                                            // created, the leaf has a DMS file, and
                                            // ImportAttributes is switched on in the
                                            // configuration.
                                            if (compilerConfiguration.ImportAttributes) compiler.ImportAttributes(leaf, rendition, file);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The element is closed on every path, so a missing volume or DMS file still
                // leaves an element that carries only the mediaTypeCode attribute.
                xwriter.WriteEndElement();
            }
            else
            {
                // Simple text element placed in the namespace bound to the given prefix.
                xwriter.WriteStartElement(nameSpace, name, R022PreNSNamespaceDict[nameSpace]);

                xwriter.WriteValue(value);

                xwriter.WriteEndElement();
            }
        }
        /// <summary>
        /// Object-model counterpart of the DocCopyBinaryText branch, used by CustomizedProcessLeaf.
        /// It does nothing when the leaf has no file or no temp path, which leaves
        /// DocCopyBinaryText unset on the element.
        /// </summary>
        private void GenerateDocCopyBinaryText(ILeaf leaf, RegistrationDossierDocDetailsElement leafElement, string tmpPath, bool excludePdfBinaries)
        {
            if (leaf.File != null && !string.IsNullOrEmpty(tmpPath))
            {
                // Disposing the scope ends the timing, so the measurement spans the volume lookup,
                // the fetch and any rendition creation.
                using (LogTimerFactory.DMSTimer(Log, "Create DocCopyBinaryText"))
                {
                    string value = string.Empty;
                    string leafTmpPath = tmpPath;
                    string leafTmpPath1 = leafTmpPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    DmsVolume volume = GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(leafTmpPath1);
                    if (volume != null)
                    {
                        using (var repository = GetServiceHelper().GetDmsMetaRepository())
                        {
                            string ext = Path.GetExtension(leafTmpPath1).Replace(".", "");
                            string volumePath = volume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                            string tempPath1 = leafTmpPath1.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                            int indexOfEqual1 = tempPath1.IndexOf(volumePath);
                            // Derives the relative path the same way as the streaming writer: the
                            // text after the volume name inside the normalised path.
                            string relativePath = leafTmpPath1.Substring(indexOfEqual1 + volume.Name.Length);

                            var dmsFile = repository.VolumeGetDmsFileFromPath(volume, relativePath, ext);
                            if (dmsFile != null)
                            {
                                string tmpFilePath;
                                using (var tempFile = new TempFile())
                                {
                                    tmpFilePath = tempFile.FullName;
                                    if (!tmpFilePath.EndsWith("." + ext))
                                    {
                                        tmpFilePath = tmpFilePath + "." + ext;
                                    }
                                    repository.FileGetFileWithContentType(dmsFile, ext, tmpFilePath);

                                    // Convert the file To base64 string
                                    if (!excludePdfBinaries)
                                    {
                                        // The whole file is read into memory and encoded at once,
                                        // unlike in the chunked writer path. The Base64 string is
                                        // therefore about four thirds of the file size.
                                        byte[] docBinaryTextInByte32 = System.IO.File.ReadAllBytes(tmpFilePath);
                                        value = Convert.ToBase64String(docBinaryTextInByte32);
                                    }
                                    else
                                    {
                                       
                                        using (var tmpFileStream = new FileStream(tmpFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                        {
                                            var compilerConfiguration = (VELTATIA.TRS.eCTD.Core.Interface.Compile.IConfigurationSettings)ConfiguationSettings;

                                            // The destination differs from the writer path:
                                            // OriginalDestination when it is set, otherwise
                                            // Destination, then SourceApplicationName and
                                            // SourceSubmissionName. The rendition result is not
                                            // kept, and no attributes are imported here.
                                            IDirectoryPath destination = this.CreateDmsDirectoryPath(!string.IsNullOrEmpty(compilerConfiguration.Job.Options.OriginalDestination) ? compilerConfiguration.Job.Options.OriginalDestination : compilerConfiguration.Job.Options.Destination)
                                            .Combine(compilerConfiguration.SourceApplicationName).Combine(compilerConfiguration.SourceSubmissionName);

                                            var compilerDirectory = this.CreateDirectory().Create(compilerConfiguration, destination).Handle;
                                            string fileHref = string.IsNullOrEmpty(leaf.HRef) ? string.Empty : leaf.HRef;

                                            repository.FolderCreateRenditionWithStream(compilerDirectory, tmpFileStream, fileHref, Settings.TargetDocumentType, Settings.TargetVersion);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The media type is set even when no DMS file was found; Value then stays
                    // empty.
                    string contentType = GetContentType(leaf.Handle, null);
                    string mediaTypeCode = "*." + contentType;

                    leafElement.DocCopyBinaryText = new DocBinary() { Value = value, MediaTypeCode = mediaTypeCode };
                }
            }
        }

        /// <summary>
        /// Builds the entry through CustomizedProcessLeaf and serializes it to text. It then
        /// reparses that text, renames the checksum elements and imports the result into Handle,
        /// replacing a matching entry or appending a new one. The StringBuilder only serves as a
        /// scratch buffer.
        /// </summary>
        public virtual void CreateLeafElement(ILeaf leaf, string tmpPath, bool excludePdfBinaries)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // No declaration is emitted, so the text loads as a single standalone element.
            // CloseOutput false leaves the StringBuilder under this method's control.
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, CloseOutput = false };
            using (XmlWriter writer = System.Xml.XmlWriter.Create(stringBuilder, settings))
            {
                // Fixed prefixes make the serializer emit hcsdo, csdo and hccdo, which the string
                // replacements and the XPath query below depend on.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

                ns.Add(HcsdoPreNS, R022PreNSNamespaceDict[HcsdoPreNS]);
                ns.Add(CsdoPreNS, R022PreNSNamespaceDict[CsdoPreNS]);
                ns.Add(HccdoPreNS, R022PreNSNamespaceDict[HccdoPreNS]);

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(RegistrationDossierDocDetailsElement));

                var leafElementObject = this.CustomizedProcessLeaf(leaf, tmpPath, excludePdfBinaries);

                xmlSerializer.Serialize(writer, leafElementObject, ns);

                var document = new System.Xml.XmlDocument();
                // Reparsing yields a node whose inner XML can be edited as text and then imported.
                document.LoadXml(stringBuilder.ToString());

                XmlNode node = document.DocumentElement;
                // Order matters here. DrugAttributeEnumTextCheckSum is a prefix of
                // DrugAttributeEnumTextCheckSumType, so replacing it first would turn the
                // algorithm element into DrugAttributeEnumTextType. Being plain text
                // substitutions, both replacements change opening and closing tags alike.
                node.InnerXml = node.InnerXml.Replace("hcsdo:DrugAttributeEnumTextCheckSumType", "hcsdo:DrugAttributeEnumText");
                node.InnerXml = node.InnerXml.Replace("hcsdo:DrugAttributeEnumTextCheckSum", "hcsdo:DrugAttributeEnumText");
                

                // ImportNode makes a deep copy owned by Handle's document, which is needed before
                // the node can be inserted there.
                XmlNode newInsertNode = this.Handle.ImportNode(node, true);

                // Binds the prefixes for the query below, which uses hccdo, csdo and hcsdo.
                XmlNamespaceManager nameSpaceManager = new XmlNamespaceManager(this.Handle.NameTable);
                nameSpaceManager.AddNamespace(HccdoPreNS, R022PreNSNamespaceDict[HccdoPreNS]);
                nameSpaceManager.AddNamespace(CsdoPreNS, R022PreNSNamespaceDict[CsdoPreNS]);
                nameSpaceManager.AddNamespace(HcsdoPreNS, R022PreNSNamespaceDict[HcsdoPreNS]);
                nameSpaceManager.AddNamespace(DocPreNS, R022PreNSNamespaceDict[DocPreNS]);

                // When the leaf has no handle, nothing is inserted and the built node is dropped.
                ILeafObject leafObject = leaf.Handle;
                if (leafObject != null)
                {
                    string leafDocId = leafObject.Property.GetValue(DocIdProperty, null)?.ToString();
                    string leafDocName = (excludePdfBinaries ? leafObject.xlinkHref : leafObject.Property.GetValue(DocNameProperty, null))?.ToString();
                    string leafRegDocCode = leafObject.Property.GetValue(RegDocCodeProperty, null)?.ToString();
                    string leafSubmission = leafObject?.Submission?.Name;
                    // An existing entry counts as the same when DocId, DocName,
                    // DrugRegistrationDocCode and SubmissionSequence all match. DocName is read
                    // with the same href rule as in CustomizedProcessLeaf. Each value goes through
                    // ToXPathLiteral, so quotes inside a value cannot break the expression.
                    string query = $"descendant::hccdo:RegistrationDossierDocDetails[csdo:DocId={ToXPathLiteral(leafDocId)} and csdo:DocName={ToXPathLiteral(leafDocName)} and hcsdo:DrugRegistrationDocCode={ToXPathLiteral(leafRegDocCode)} and hcsdo:SubmissionSequence={ToXPathLiteral(leafSubmission)}]";
                    var targetNode = this.Handle.SelectSingleNode(query, nameSpaceManager);

                    // A match is replaced in place under the document element and keeps its
                    // position; otherwise the entry is appended as the last child.
                    if (targetNode != null)
                    {
                        var parentNode = this.Handle.DocumentElement;
                        parentNode.ReplaceChild(newInsertNode, targetNode);
                    }
                    else
                    {
                        this.Handle.DocumentElement.AppendChild(newInsertNode);
                    }
                }
                
                stringBuilder.Clear();
                writer.Close();
            }
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape character, so the quote style is chosen per
        /// value. Null gives '', a value without apostrophes is wrapped in apostrophes, and a value
        /// with apostrophes but no double quotes is wrapped in double quotes. A value with both is
        /// split with concat: a'b"c becomes concat('a',"'",'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null) return "''";
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Opens the index through the file service, reads its local copy as text and parses it. It
        /// returns null when there is no local copy. An error reported by Open is only logged as a
        /// warning and is never thrown, so callers must check the result for null.
        /// </summary>
        public System.Xml.XmlDocument LoadIndexXml(IConfigurationSettings settings, string rO22Path)
        {
            System.Xml.XmlDocument indexR022Document = null;

            Exception exception = null;

            var filePath = CreateFilePathWith1Params(rO22Path);

            IFile file = GetFileService().Open(settings, filePath, out exception);

            string indexTmpFile = file?.LocalCopy?.FullName;
            if (!string.IsNullOrEmpty(indexTmpFile))
            {
                string content = System.IO.File.ReadAllText(indexTmpFile);
                indexR022Document = new System.Xml.XmlDocument();
                indexR022Document.LoadXml(content);
            }
            if (exception != null)
            {
                Log.Warn(exception);
            }

            return indexR022Document;
        }
        /// <summary>
        /// Resolves the file extension for a leaf's rendition. Replace leaves first switch to the
        /// modified leaf found through the application, and return null when there is no
        /// application. Content types of three or more characters are converted to a DOS extension
        /// by the DMS after login. Delete leaves without a rendition fall back to their referenced
        /// leaf.
        /// </summary>
        public string GetContentType(ILeafObject leaf, IApplicationBase application)
        {
            if (leaf.Operation == Operation.Replace)
            {
                if (application == null)
                {
                    return null;
                }

                var modifiedLeaf = (application.Handle as EctdApplication).GetModifiedLeaf(leaf, true);

                if (modifiedLeaf != null)
                {
                    leaf = modifiedLeaf;
                }
            }

            if (leaf != null && leaf.DmsRendition != null && leaf.DmsRendition.ContentType != null)
            {
                try
                {
                    string contentType = leaf.DmsRendition.ContentType.ToLower();

                    // A lower-cased type shorter than three characters is returned unchanged, a
                    // missing volume returns null, and a failed login keeps the lower-cased type.
                    if (contentType.Length >= 3)
                    {
                        string driverServiceEndpoint = GetServiceHelper().DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                        var volume = GetServiceHelper().DmsManager.GetVolume(driverServiceEndpoint, leaf.DmsRendition.Volume);

                        if(volume == null) return null;

                        if (GetServiceHelper().DmsManager.LoginProcedure(volume, null))
                        {
                            using (LogTimerFactory.DMSTimer(Log, "GetContentType"))
                            {
                                using (var repository = this.GetServiceHelper().GetDmsMetaRepository())
                                {
                                    contentType = repository.VolumeContentType2DosExt(volume, leaf.DmsRendition.ContentType.ToLower());

                                }
                            }
                        }
                    }
                    return contentType;
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and then rethrown, so callers still receive the
                    // original failure.
                    if (Log.IsErrorEnabled) Log.Error("GetContentType threw exception: ", ex);
                    throw;
                }
            }
            else
            {
                // The recursion follows ReferenceLeaf with no application, so a chain of deleted
                // references is walked until a rendition is found or a link is missing.
                if (leaf.LeafType == LeafType.Delete && leaf.ReferenceLeaf != null)
                {
                    return GetContentType(leaf.ReferenceLeaf, null);
                }
                else
                {
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Decodes the Base64 content of the element the reader is on into a temp file, then stores
        /// it as a rendition named path under submissionDirectory. ReadElementContentAsBase64
        /// returns 0 once the element is exhausted, which ends the loop. The method always returns
        /// true, so failures show up only as exceptions.
        /// </summary>
        public bool CopyBase64ElementContentsToDmsFile(XmlReader reader, string path, IDirectory submissionDirectory, IConfigurationSettings settings)
        {
            using (TempFile fileCopy = new TempFile())
            {
                using (FileStream outFile = new FileStream(fileCopy.GetTempFileName(), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    byte[] tmpBuf = new byte[8192];
                    int writtenCount = 0;

                    while ((writtenCount = reader.ReadElementContentAsBase64(tmpBuf, 0, tmpBuf.Length)) > 0)
                    {
                        outFile.Write(tmpBuf, 0, writtenCount);
                    }

                    // The stream is flushed so the rendition sees all written bytes. It is passed
                    // on still open and rewound; the handler reads it from its current position.
                    outFile.Flush();
                    outFile.Position = 0;
                    // A repository is opened and disposed for each call. The stream is still open
                    // at this point, because the outer using closes it only afterwards.
                    using (var repository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        DmsRendition rendition = repository.FolderCreateRenditionWithStream(submissionDirectory.Handle, outFile, path, settings.TargetDocumentType, settings.TargetVersion);
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Adds code-to-leaf-path pairs from a template's XML to codeToLeafPathDict, one key for
        /// each element with a leafpath attribute. By default the key is the first space-separated
        /// word of the title, so a title of 2.3.S Summary gives 2.3.S. Dictionary.Add throws when
        /// the key is already present, whether it came from this template or an earlier one.
        /// </summary>
        public void GetCodeToLeafPath(Dictionary<string, string> codeToLeafPathDict, IEctdTemplate template, bool isNodeType = false)
        {
            System.Xml.XmlDocument tempDocument = new System.Xml.XmlDocument();
            tempDocument.LoadXml(template.TemplateXml);
            XmlNodeList leafPaths = tempDocument.SelectNodes("//*[@leafpath]");
            foreach (XmlNode element in leafPaths)
            {
                var title = element.Attributes["title"]?.Value?.Split(' ');
                var leafPath = element.Attributes["leafpath"]?.Value;
                if (isNodeType)
                {
                    // In node-group child templates, a templatenodeid known to MappingTitle
                    // supplies the key instead, so ich-m2-3-s gives 2.3.S; continue then skips the
                    // title rule.
                    var templateNodeId = element.Attributes["templatenodeid"]?.Value;
                    if (!string.IsNullOrEmpty(templateNodeId) && MappingTitle.ContainsKey(templateNodeId) && leafPath != null)
                    {
                        codeToLeafPathDict.Add(MappingTitle[templateNodeId], leafPath);
                        continue;
                    }
                }
                
                // Split always returns at least one piece, so title[0] exists; an empty title
                // gives an empty key.
                if (title != null && title.Length > 0 && leafPath != null)
                {
                    codeToLeafPathDict.Add(title[0], leafPath);
                }
            }
            if (ichNodeGroupTemplate != null && ichNodeGroupTemplate.Count > 0)
            {
                // Descends into child templates. For each nodetype element, the first entry of
                // ichNodeGroupTemplate whose ParentTemplateNodeID equals its templatenodeid is
                // read with isNodeType true, and nested node groups recurse further through the
                // same list.
                XmlNodeList nodeGroups = tempDocument.SelectNodes("//*[@nodetype]");
                if (nodeGroups != null && nodeGroups.Count > 0)
                {
                    foreach (XmlNode element in nodeGroups)
                    {
                        var templateNodeId = element.Attributes["templatenodeid"]?.Value;
                        var childTemplate = ichNodeGroupTemplate.Where(t => t.ParentTemplateNodeID == templateNodeId).FirstOrDefault();
                        if (childTemplate != null)
                        {
                            GetCodeToLeafPath(codeToLeafPathDict, childTemplate, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the leaf path of the first DescriptiveObject whose Description matches docCode,
        /// ignoring case, and whose Name is a key in codeToLeafPathDict. A match whose Name is
        /// absent is passed over. The file-name part of docName is appended after a slash, so
        /// m2/23-qos/23s-drug-sub and a.pdf give m2/23-qos/23s-drug-sub/a.pdf; with no match the
        /// result is null.
        /// </summary>
        public string GetHrefFromCodes(string docCode, string docName, ArrayList r022DocCodes, Dictionary<string, string> codeToLeafPathDict)
        {
            string href = null;
            foreach (VELTATIA.TRS.WCF.DB.Objects.DescriptiveObject element in r022DocCodes)
            {
                if (string.Equals(element.Description, docCode, StringComparison.OrdinalIgnoreCase))
                {
                    if (codeToLeafPathDict.ContainsKey(element.Name))
                    {
                        href = codeToLeafPathDict[element.Name];
                        break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(href))
            {
                docName = Path.GetFileName(docName);
                href = href + "/" + docName;
            }
            return href;
        }
        
        /// <summary>
        /// Reverse of the writer paths: reads an index file and writes each embedded document back
        /// to the DMS under its template leaf path. Regional codes are read into the dictionary
        /// before ICH codes, so a code present in both templates makes Add throw.
        /// </summary>
        public void ExtractAllPdfsFromIndexFile(IConfigurationSettings settings, IFilePath indexRO22Path, IEctdTemplate regionalTemplate, IEctdTemplate ichTemplate, ArrayList r022DocCodes, IDirectory submissionDirectory)
        {
            Exception exception = null;

            IFile file = GetFileService().Open(settings, indexRO22Path, out exception);

            string leafTmpFile = file?.LocalCopy?.FullName;

            if (!string.IsNullOrEmpty(leafTmpFile))
            {
                var dictionary = new Dictionary<string, string>();
                GetCodeToLeafPath(dictionary, regionalTemplate);
                GetCodeToLeafPath(dictionary, ichTemplate);
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // A forward-only reader keeps large Base64 content out of memory, unlike
                // LoadIndexXml, which loads the whole document.
                using (XmlReader l022Reader = XmlReader.Create(leafTmpFile, readerSettings))
                {
                    string docCode = string.Empty;
                    string docName = string.Empty;
                    while (l022Reader.Read())
                    {
                        // Names are compared together with their prefixes, so the file must use
                        // the prefixes exactly as written here. Each new entry clears the saved
                        // code and name, so values do not carry over from the previous entry.
                        if (l022Reader.NodeType == XmlNodeType.Element && l022Reader.Name == "hccdo:RegistrationDossierDocDetails")
                        {
                            docCode = string.Empty;
                            docName = string.Empty;
                        }
                        else if (l022Reader.NodeType == XmlNodeType.Element && l022Reader.Name == "csdo:DocName")
                        {
                            // Read moves onto the text node, whose Value is the element text.
                            l022Reader.Read();
                            // get document name
                            docName = l022Reader.Value;

                        }
                        else if (l022Reader.NodeType == XmlNodeType.Element && l022Reader.Name == "hcsdo:DrugRegistrationDocCode")
                        {
                            l022Reader.Read();
                            //get doc code
                            docCode = l022Reader.Value;

                        }
                        else if (l022Reader.NodeType == XmlNodeType.Element && l022Reader.Name == "hcsdo:DocCopyBinaryText")
                        {
                            // then extract content
                            if (!string.IsNullOrEmpty(docCode) && !string.IsNullOrEmpty(docName))
                            {
                                // Content is copied only when both the code and the name were seen
                                // earlier in the same entry and a leaf path is found. The writer's
                                // output order puts those two elements first; when a condition
                                // fails, the element is left in the stream.
                                var href = GetHrefFromCodes(docCode, docName, r022DocCodes, dictionary);
                                if (!string.IsNullOrEmpty(href))
                                {
                                    CopyBase64ElementContentsToDmsFile(l022Reader, href, submissionDirectory, settings);
                                }
                            }
                        }
                    }
                }
            }

            // The opened file is disposed whether or not a local copy existed; the
            // null-conditional call skips this when Open returned no file.
            file?.Dispose();
        }
        #endregion

        #region const

        /// <summary>
        /// Module folder hrefs; MappingHref links each one to a template node id.
        /// </summary>
        public const string HrefM23S = "m2/23-qos/23s-drug-sub";
        public const string HrefM23P = "m2/23-qos/23p-drug-product";
        public const string HrefM273 = "m2/27-clin-sum/273-sum-clin-eff";
        public const string HrefM32S = "m3/32-body-data/32s-drug-sub";
        public const string HrefM32P = "m3/32-body-data/32p-drug-prod";
        /// <summary>
        /// Contains ${...} placeholder tokens instead of a concrete folder name.
        /// </summary>
        public const string HrefM32P4 = "m3/32-body-data/32p-drug-prod/${Product}-${Dosage Form} ${Dosage Strength}/32p4-contr-excip";
        public const string HrefM32A3 = "m3/32-body-data/32a-app/32a3-excip";
        public const string HrefM535 = "m5/53-clin-stud-rep/535-rep-effic-safety-stud";
        public const string HrefM32P4Excip = "32p4-contr-excip";
        public const string HrefM32A1 = "m3/32-body-data/32a-app/32a1-fac-equip";
        public const string HrefM32A2 = "m3/32-body-data/32a-app/32a2-advent-agent";

        /// <summary>
        /// Element names of the module sections that the hrefs above refer to.
        /// </summary>
        public const string ElementM23S = "m2-3-s-drug-substance";
        public const string ElementM23P = "m2-3-p-drug-product";
        public const string ElementM32S = "m3-2-s-drug-substance";
        public const string ElementM32P = "m3-2-p-drug-product";
        public const string ElementM273 = "m2-7-3-summary-of-clinical-efficacy";
        public const string ElementM535 = "m5-3-5-reports-of-efficacy-and-safety-studies";
        public const string ElementM32A3 = "m3-2-a-3-excipients";

        public const string ElementM32A1 = "m3-2-a-1-facilities-and-equipment";
        public const string ElementM32A2 = "m3-2-a-2-adventitious-agents-safety-evaluation";

        public static readonly string IndexFileName = "index-r-022.xml";
        public static readonly string EAEURegion = "eaeu";

        /// <summary>
        /// Local name of the per-document entry element, which is written under the hccdo prefix.
        /// </summary>
        public static readonly string RegistrationDossierDocDetails = "RegistrationDossierDocDetails";
        /// <summary>
        /// Prefix names, each a key into R022PreNSNamespaceDict. SchemaLocationPreNS names the
        /// schemaLocation attribute rather than a prefix.
        /// </summary>
        public static readonly string HccdoPreNS = "hccdo";
        public static readonly string CsdoPreNS = "csdo";
        public static readonly string HcsdoPreNS = "hcsdo";
        public static readonly string CcdoPreNS = "ccdo";
        public static readonly string DocPreNS = "doc";
        public static readonly string BdtPreNS = "bdt";
        public static readonly string XsiPreNS = "xsi";
        public static readonly string SchemaLocationPreNS = "schemaLocation";

        /// <summary>
        /// Maps each prefix to its namespace URI, and every writer looks the URI up by prefix. The
        /// schemaLocation entry holds a namespace and a schema file name separated by a space.
        /// Static fields initialise in textual order, so the prefix strings above must stay
        /// declared before this table.
        /// </summary>
        public static readonly Dictionary<string, string> R022PreNSNamespaceDict = new Dictionary<string, string>
        {
            {
                DocPreNS, "urn:EEC:R:DrugRegistrationDocDossierContentDetails:v1.0.0"
            },
            {
                BdtPreNS, "urn:EEC:M:BaseDataTypes:v0.4.6"
            },
            {
                HccdoPreNS, "urn:EEC:M:HC:ComplexDataObjects:v1.0.3"
            },
            {
                CsdoPreNS, "urn:EEC:M:SimpleDataObjects:v0.4.6"
            },
            {
                HcsdoPreNS, "urn:EEC:M:HC:SimpleDataObjects:v1.0.3"
            },
            {
                CcdoPreNS, "urn:EEC:M:ComplexDataObjects:v0.4.6"
            },
            {
                XsiPreNS, "http://www.w3.org/2001/XMLSchema-instance"
            },
            {
                SchemaLocationPreNS, "urn:EEC:R:DrugRegistrationDocDossierContentDetails:v1.0.0 EEC_R_DrugRegistrationDocDossierContentDetails_v1.0.0.xsd"
            }
        };

        /// <summary>
        /// Leaf property names read through GetValue. DocId and DocIdProperty hold the same string,
        /// as do DocName and DocNameProperty, so the property and element names coincide for those
        /// two.
        /// </summary>
        public static readonly string FileIndProperty = "FileInd";
        public static readonly string DocId = "DocId";
        public static readonly string DocName = "DocName";
        public static readonly string RegDocCodeProperty = "RegDocCode";
        public static readonly string RegDocNameProperty = "RegDocName";
        public static readonly string RegFileCodeProperty = "RegFileCode";
        public static readonly string ValidityDateProperty = "ValidityDate";
        public static readonly string BusEntityNameProperty = "BusEntityName";
        public static readonly string AnyDetailsProperty = "AnyDetails";
        public static readonly string RegFileNameProperty = "RegFileName";
        public static readonly string CreationDateProperty = "CreationDate";

        /// <summary>
        /// Property names of a single attribute item.
        /// </summary>
        public static readonly string AttEnumTextProperty = "AttEnumText";
        public static readonly string AttKindEnumCodeProperty = "AttKindEnumCode";
        public static readonly string AttKindNameProperty = "AttKindName";

        public static readonly string DocIdProperty = "DocId";
        public static readonly string DocNameProperty = "DocName";
        public static readonly string DocumentDescription = "DocumentDescription";
        public static readonly string BinaryMode = "BinaryMode";
        public static readonly string ActiveSubstanceNameProperty = "ActiveSubstanceName";
        public static readonly string AuxiliarySubstanceNameProperty = "AuxiliarySubstanceName";
        public static readonly string DrugProductNameProperty = "DrugProductName";
        public static readonly string IndicationTextProperty = "IndicationText";
        public static readonly string ManufacturerNameProperty = "ManufacturerName";

        /// <summary>
        /// Element local names. They also serve as keys in the writer tables and in the static
        /// dictionaries below, where a repeated value would make the initializer throw.
        /// </summary>
        public static readonly string RegistrationFileIndicator = "RegistrationFileIndicator";
        public static readonly string DrugRegistrationDocCode = "DrugRegistrationDocCode";
        public static readonly string DrugRegistrationDocName = "DrugRegistrationDocName";
        public static readonly string DrugRegistrationFileCode = "DrugRegistrationFileCode";
        public static readonly string DrugRegistrationFileName = "DrugRegistrationFileName";
        public static readonly string DocCreationDate = "DocCreationDate";
        public static readonly string DocValidityDate = "DocValidityDate";
        public static readonly string BusinessEntityName = "BusinessEntityName";
        public static readonly string DrugAttributeEnumText = "DrugAttributeEnumText";
        public static readonly string AnyDetails = "AnyDetails";
        public static readonly string SubmissionSequence = "SubmissionSequence";
        public static readonly string OperationAtribute = "OperationAtribute";

        /// <summary>
        /// Element that holds the embedded file; the selector adds the prefix to give
        /// hcsdo:DocCopyBinaryText.
        /// </summary>
        public static readonly string DocCopyBinaryText = "DocCopyBinaryText";
        public static readonly string DocCopyBinaryTextXmlSelector = HcsdoPreNS + ":" + DocCopyBinaryText;

        public static readonly string ActiveSubstanceName = "ActiveSubstanceName";
        public static readonly string AuxiliarySubstanceName = "AuxiliarySubstanceName";
        public static readonly string DrugProductName = "DrugProductName";
        public static readonly string IndicationText = "IndicationText";
        public static readonly string ManufacturerName = "ManufacturerName";

        public static readonly string DosageFormName = "DosageForm";
        public static readonly string DosageStrengthName = "DosageStrength";
        public static readonly string NovelExcipientName = "NovelExcipient";
        public static readonly string ProductSuffixName = "ProductIndex";

        public static readonly string ModifiedFile = "ModifiedFile";


        /// <summary>
        /// Attribute name and kind values used on DrugAttributeEnumText; both leaf paths write the
        /// two checksum kinds.
        /// </summary>
        public static readonly string AttributeKindName = "AttributeKindName";
        public static readonly string AttributeKindNameChecksum = "CHECKSUMM";
        public static readonly string AttributeKindNameCheck_Alg = "CHECK_ALG";
        public static readonly string AttributeKindNameDosageForm = "Dosage Form";
        public static readonly string AttributeKindNameDosageStrength = "Dosage Strength";
        public static readonly string AttributeKindNameNovelExcipient = "Novel Excipient";
        public static readonly string AttributeProductSuffix = "Product Index";

        #region Eaeu Properties
        /// <summary>
        /// Names of the regional elements, paired with their prefixes in ElementNamePrefixNSDict.
        /// </summary>
        public static readonly string EDocCode = "EDocCode";
        public static readonly string EDocId = "EDocId";
        public static readonly string EDocRefId = "EDocRefId";
        public static readonly string EDocDateTime = "EDocDateTime";
        public static readonly string UnifiedCountryCode = "UnifiedCountryCode";
        public static readonly string RegistrationNumberId = "RegistrationNumberId";
        public static readonly string ApplicationId = "ApplicationId";
        public static readonly string RegistrationKindCode = "RegistrationKindCode";
        #endregion

        /// <summary>
        /// Element names that can hold leaf properties. SubmissionSequence, OperationAtribute, the
        /// compound checksum keys and DocCopyBinaryText are not in this list.
        /// </summary>
        public static readonly List<string> LeafPropertyElementNames = new List<string>
        {
            RegistrationFileIndicator,
            DocId,
            DocName,
            DrugRegistrationDocCode,
            DrugRegistrationDocName,
            DrugRegistrationFileCode,
            DrugRegistrationFileName,
            DocCreationDate,
            DocValidityDate,
            BusinessEntityName,
            DrugAttributeEnumText,
            AnyDetails,
            DocumentDescription,
            BinaryMode,
            ActiveSubstanceName,
            AuxiliarySubstanceName,
            DrugProductName,
            IndicationText,
            ManufacturerName
        };

        /// <summary>
        /// Maps leaf property names to element names, for example RegDocCode to
        /// DrugRegistrationDocCode. Keys must be distinct, because the initializer throws on a
        /// duplicate when the type is first used.
        /// </summary>
        public static readonly Dictionary<string, string> PropertyNameAttrNameDict = new Dictionary<string, string>
        {
            {FileIndProperty, RegistrationFileIndicator},
            {DocIdProperty, DocId},
            {DocNameProperty, DocName},
            {RegDocCodeProperty, DrugRegistrationDocCode},
            {RegDocNameProperty, DrugRegistrationDocName},
            {RegFileCodeProperty, DrugRegistrationFileCode},
            {RegFileNameProperty, DrugRegistrationFileName},
            {CreationDateProperty, DocCreationDate},
            {ValidityDateProperty, DocValidityDate},
            {BusEntityNameProperty, BusinessEntityName},
            {AttEnumTextProperty, DrugAttributeEnumText},
            {AnyDetailsProperty, AnyDetails},
            {ActiveSubstanceNameProperty, ActiveSubstanceName},
            {AuxiliarySubstanceNameProperty, AuxiliarySubstanceName},
            {DrugProductName, DrugProductName},
            {IndicationTextProperty, IndicationText},
            {ManufacturerNameProperty, ManufacturerName}
        };

        /// <summary>
        /// Maps element names to prefixes, agreeing with the writer's per-call nameSpaceDict for
        /// every name the two share.
        /// </summary>
        public static readonly Dictionary<string, string> PropertyNamePrefixNSDict = new Dictionary<string, string>
        {
            {RegistrationFileIndicator, HcsdoPreNS},
            {DocId, CsdoPreNS},
            {DocName, CsdoPreNS},
            {DrugRegistrationDocCode, HcsdoPreNS},
            {DrugRegistrationDocName, HcsdoPreNS},
            {DrugRegistrationFileCode, HcsdoPreNS},
            {DrugRegistrationFileName, HcsdoPreNS},
            {DocCreationDate, CsdoPreNS},
            {DocValidityDate, CsdoPreNS},
            {BusinessEntityName, CsdoPreNS},
            {DrugAttributeEnumText, HcsdoPreNS},
            {AnyDetails, CsdoPreNS},
            {DocCopyBinaryText, HcsdoPreNS},
            {ActiveSubstanceName, HcsdoPreNS},
            {AuxiliarySubstanceName, HcsdoPreNS},
            {DrugProductName, HcsdoPreNS},
            {IndicationText, HcsdoPreNS},
            {ManufacturerName, HcsdoPreNS},
        };

        /// <summary>
        /// Regional element names, kept in their listed order.
        /// </summary>
        public static readonly List<string> RegionalElementNames = new List<string>
        {
            EDocCode,
            EDocId,
            EDocRefId,
            EDocDateTime,
            UnifiedCountryCode,
            RegistrationNumberId,
            ApplicationId,
            RegistrationKindCode
        };

        /// <summary>
        /// Maps regional element names to prefixes; RegionalElementNamesWithPrefix is built from
        /// it.
        /// </summary>
        public static readonly Dictionary<string, string> ElementNamePrefixNSDict = new Dictionary<string, string>
        {
            {EDocCode, CsdoPreNS},
            {EDocId, CsdoPreNS},
            {EDocRefId, CsdoPreNS},
            {EDocDateTime, CsdoPreNS},
            {UnifiedCountryCode, CsdoPreNS},
            {RegistrationNumberId, HcsdoPreNS},
            {ApplicationId, HcsdoPreNS},
            {RegistrationKindCode, HcsdoPreNS},
        };

        /// <summary>
        /// Built at type initialisation from ElementNamePrefixNSDict, giving strings such as
        /// csdo:EDocCode and hcsdo:RegistrationNumberId. The dictionary must stay declared above
        /// this list, or the lookups would run against a field that is still null.
        /// </summary>
        public static readonly List<string> RegionalElementNamesWithPrefix = new List<string>
        {
            ElementNamePrefixNSDict[EDocCode] + ":" + EDocCode,
            ElementNamePrefixNSDict[EDocId] + ":" + EDocId,
            ElementNamePrefixNSDict[EDocRefId] + ":" + EDocRefId,
            ElementNamePrefixNSDict[EDocDateTime] + ":" + EDocDateTime,
            ElementNamePrefixNSDict[UnifiedCountryCode] + ":" + UnifiedCountryCode,
            ElementNamePrefixNSDict[RegistrationNumberId] + ":" + RegistrationNumberId,
            ElementNamePrefixNSDict[ApplicationId] + ":" + ApplicationId,
            ElementNamePrefixNSDict[RegistrationKindCode] + ":" + RegistrationKindCode,
        };

        /// <summary>
        /// Maps template node ids to section codes; GetCodeToLeafPath uses it so node-group leaves
        /// are keyed by codes such as 3.2.A.1 rather than by a title word.
        /// </summary>
        public static readonly Dictionary<string, string> MappingTitle = new Dictionary<string, string>()
        {
            { "ich-m2-3-s", "2.3.S" },
            { "ich-m2-3-p", "2.3.P" },
            { "ich-m2-7-3", "2.7.3" },
            { "ich-m3-2-a-1", "3.2.A.1" },
            { "ich-m3-2-a-2", "3.2.A.2" },
            { "ich-m3-2-a-3", "3.2.A.3" }
        };

        /// <summary>
        /// Template node ids for the mapped sections, including ids with no MappingTitle entry such
        /// as ich-m3-2-s.
        /// </summary>
        public static readonly List<string> MappingTemplateNodeId = new List<string>()
        {
            "ich-m2-3-s",
            "ich-m2-3-p",
            "ich-m2-7-3",
            "ich-m3-2-s",
            "ich-m3-2-p",
            "ich-m3-2-p-4",
            "ich-m3-2-a-1",
            "ich-m3-2-a-2",
            "ich-m3-2-a-3",
            "ich-m5-3-5"
        };

        /// <summary>
        /// Maps href constants to template node ids. Keys match only as literal text, so the
        /// placeholder href for ich-m3-2-p-4 is found only in its raw form.
        /// </summary>
        public static readonly Dictionary<string, string> MappingHref = new Dictionary<string, string>()
        {
            { HrefM23S, "ich-m2-3-s" },
            { HrefM23P, "ich-m2-3-p" },
            { HrefM273, "ich-m2-7-3" },
            { HrefM32S, "ich-m3-2-s" },
            { HrefM32P, "ich-m3-2-p" },
            { HrefM32P4, "ich-m3-2-p-4" },
            { HrefM32A3, "ich-m3-2-a-3" },
            { HrefM535, "ich-m5-3-5" },
            { HrefM32A1, "ich-m3-2-a-1" },
            { HrefM32A2, "ich-m3-2-a-2" }

        };

        /// <summary>
        /// Character replacement table. Keys are mostly accented or special letters in upper and
        /// lower case, and every value is a lowercase ASCII letter or a digit. Lookups match whole
        /// key strings exactly.
        /// </summary>
        public static readonly Dictionary<string, string> Map = new Dictionary<string, string>()
        {
            { "£", "l" },
            { "µ", "u" },
            { "²", "2" },
            { "³", "3" },
            { "Á", "a" },
            { "À", "a" },
            { "Â", "a" },
            { "Ä", "a" },
            { "Ă", "a" },
            { "Ā", "a" },
            { "Ã", "a" },
            { "Å", "a" },
            { "Ą", "a" },
            { "Æ", "a" },
            { "Ć", "c" },
            { "Ċ", "c" },
            { "Ĉ", "c" },
            { "Č", "c" },
            { "Ç", "c" },
            { "Ď", "d" },
            { "Đ", "d" },
            { "Ð", "d" },
            { "É", "e" },
            { "È", "e" },
            { "Ė", "e" },
            { "Ê", "e" },
            { "Ë", "e" },
            { "Ě", "e" },
            { "Ē", "e" },
            { "Ę", "e" },
            { "Ġ", "g" },
            { "Ĝ", "g" },
            { "Ğ", "g" },
            { "Ģ", "g" },
            { "Ĥ", "h" },
            { "Ħ", "h" },
            { "Í", "i" },
            { "Ì", "i" },
            { "İ", "i" },
            { "Î", "i" },
            { "Ï", "i" },
            { "Ī", "i" },
            { "Ĩ", "i" },
            { "į", "j" },
            { "ĮČ", "j" },
            { "Ĵ", "j" },
            { "ĸ", "k" },
            { "Ķ", "k" },
            { "Ĺ", "l" },
            { "Ľ", "l" },
            { "Ļ", "l" },
            { "Ł", "l" },
            { "Ń", "n" },
            { "Ň", "n" },
            { "Ñ", "n" },
            { "Ņ", "n" },
            { "Ŋ", "n" },
            { "Ó", "o" },
            { "Ò", "o" },
            { "Ô", "o" },
            { "Ö", "o" },
            { "Ō", "o" },
            { "Õ", "o" },
            { "Ő", "o" },
            { "Ø", "o" },
            { "Ŕ", "r" },
            { "Ř", "r" },
            { "Ŗ", "r" },
            { "Ś", "s" },
            { "Ŝ", "s" },
            { "Š", "s" },
            { "Ş", "s" },
            { "ß", "b" },
            { "Ť", "t" },
            { "Ţ", "t" },
            { "ŧ", "t" },
            { "ŦŽ", "t" },
            { "Ú", "u" },
            { "Ù", "u" },
            { "Û", "u" },
            { "Ü", "u" },
            { "Ŭ", "u" },
            { "Ū", "u" },
            { "Ũ", "u" },
            { "ů", "u" },
            { "Ų", "u" },
            { "Ű", "u" },
            { "Ý", "y" },
            { "ÿ", "y" },
            { "Ź", "z" },
            { "Ż", "z" },
            { "Ž", "z" },
            { "á", "a" },
            { "à", "a" },
            { "â", "a" },
            { "ä", "a" },
            { "ă", "a" },
            { "ā", "a" },
            { "ã", "a" },
            { "å", "a" },
            { "ą", "a" },
            { "æ", "a" },
            { "ć", "c" },
            { "ċ", "c" },
            { "ĉ", "c" },
            { "č", "c" },
            { "ç", "c" },
            { "ď", "d" },
            { "đ", "d" },
            { "ð", "d" },
            { "é", "e" },
            { "è", "e" },
            { "ė", "e" },
            { "ê", "e" },
            { "ë", "e" },
            { "ě", "e" },
            { "ē", "e" },
            { "ę", "e" },
            { "ġ", "g" },
            { "ĝ", "g" },
            { "ğ", "g" },
            { "ģ", "g" },
            { "ĥ", "h" },
            { "ħ", "h" },
            { "í", "i" },
            { "ì", "i" },
            { "i", "i" },
            { "î", "i" },
            { "ï", "i" },
            { "ī", "i" },
            { "ĩ", "i" },
            { "įč", "j" },
            { "ĵ", "j" },
            { "ķ", "k" },
            { "ĺ", "l" },
            { "ľ", "l" },
            { "ļ", "l" },
            { "ł", "l" },
            { "ń", "n" },
            { "ň", "n" },
            { "ñ", "n" },
            { "ņ", "n" },
            { "ŋ", "n" },
            { "ó", "o" },
            { "ò", "o" },
            { "ô", "o" },
            { "ö", "o" },
            { "ō", "o" },
            { "õ", "o" },
            { "ő", "o" },
            { "ø", "o" },
            { "ŕ", "r" },
            { "ř", "r" },
            { "ŗ", "r" },
            { "ś", "s" },
            { "ŝ", "s" },
            { "š", "s" },
            { "ş", "s" },
            { "ť", "t" },
            { "ţ", "t" },
            { "ŧž", "t" },
            { "ú", "u" },
            { "ù", "u" },
            { "û", "u" },
            { "ü", "u" },
            { "ŭ", "u" },
            { "ū", "u" },
            { "ũ", "u" },
            { "ų", "u" },
            { "ű", "u" },
            { "ý", "y" },
            { "ź", "z" },
            { "ż", "z" },
            { "ž", "z" }
        };
        #endregion
    }
}
