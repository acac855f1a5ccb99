/*
 * Collects, as Unity-injected properties, the delegates a compiler calls to build documents,
 * files, XML elements, schemas, metadata and helpers, plus two lazily created services. Unity
 * fills every property marked [Dependency] when it builds or builds up the object. The class
 * therefore works only when obtained through the container: a plain new leaves every property
 * null. The compiler calls a Func each time it needs an object rather than holding one instance,
 * and reads Lazy.Value only when the XML or driver service is first needed. Dispose ends the
 * arrangement by dropping every reference.
 */
using System;
using System.Xml;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using static VELTATIA.TRS.eCTD.Core.Base.Model.EntityContainer;
using IAttributeMapping = VELTATIA.TRS.Common.Core.Interface.IAttributeMapping;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Compile.IConfigurationSettings;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;
using IXmlFolder = VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder;

namespace VELTATIA.TRS.eCTD.Core.Base.Compile
{
    /// <summary>
    /// The factories and services a compiler takes from the container, resolved once per
    /// compiler.
    /// </summary>
    public class BaseCompilerDependency : IDisposable
    {
        /// <summary>
        /// Every property is public with a setter because Unity property injection assigns it after
        /// construction; without [Dependency] it stays null.
        /// </summary>
        [Dependency]
        public Func<IAttributeMapping> CreateAttributeMapping { get; set; }

        [Dependency]
        public Func<IContext, IDocumentProcessor> CreateDocumentProcessorWithContext { get; set; }

        [Dependency]
        public Func<ITemplate, ISchema> CreateTemplateSchemaWithTemplate { get; set; }

        [Dependency]
        public Func<IFile> GetDmsFile { get; set; }

        [Dependency]
        public Func<IDirectoryPath, ILeaf, DmsRendition, IFile, DelegateHelper> CreateDelegateHelperWith4Params { get; set; }

        [Dependency]
        public Func<IDirectoryPath, ILeaf, IFile, DelegateHelper> CreateDelegateHelper3ParamsWithoutRendition { get; set; }

        [Dependency]
        public Func<IDirectoryPath, ILeaf, DelegateHelper> CreateDelegateHelperWith2ParamsAppPathLeaf { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings, DmsFile, ContentType, IFile> CreateFileWith3Params { get; set; }

        /// <summary>
        /// FileRow is EntityContainer's nested row type, reached through the using static import
        /// above; this delegate turns such a row into a model IFile.
        /// </summary>
        [Dependency]
        public Func<FileRow, VELTATIA.TRS.eCTD.Core.Interface.Model.IFile> CreateModelFile { get; set; }

        [Dependency]
        public Func<IXmlSubmission, XmlDocument, ISchema, IXmlDocument> CreateXmlDocument3ParamsXmlSubmissionXmlDocumentSchema { get; set; }

        [Dependency]
        public Func<AttributeMappingCollection> CreateAttributeMappingCollection { get; set; }

        [Dependency]
        public Func<IAttributeNames> CreateAttributeNames { get; set; }

        [Dependency]
        public Func<ITemplateMapping> CreateTemplateMapping { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IXmlFolder> CreateXmlFolder { get; set; }

        [Dependency]
        public Func<CompileService> CreateCompileService { get; set; }

        [Dependency]
        public Func<IMetaData> CreateMetaData { get; set; }

        /// <summary>
        /// Lazy defers creating the XML service until Value is first read, and then returns that
        /// same instance on every later read.
        /// </summary>
        [Dependency]
        public Lazy<IXmlServices> CreateXmlService { get; set; }

        [Dependency]
        public Func<IXmlElement, ILeafElement> CreateLeafElementInstance { get; set; }

        [Dependency]
        public Lazy<IDriver> DriverService { get; set; }

        [Dependency]
        public Func<LeafCollection> LeafCollectionObject { get; set; }

        /// <summary>
        /// Only drops the references so the delegates and lazies can be collected. Objects already
        /// created through them stay with their callers and are not disposed here. After this call
        /// any use of these properties throws a NullReferenceException, so Dispose must come after
        /// the compiler's last use.
        /// </summary>
        public void Dispose()
        {
            CreateAttributeMapping = null;
            CreateDocumentProcessorWithContext = null;
            CreateTemplateSchemaWithTemplate = null;
            GetDmsFile = null;
            CreateDelegateHelperWith4Params = null;
            CreateDelegateHelper3ParamsWithoutRendition = null;
            CreateDelegateHelperWith2ParamsAppPathLeaf = null;
            CreateFileWith3Params = null;
            CreateModelFile = null;
            CreateXmlDocument3ParamsXmlSubmissionXmlDocumentSchema = null;
            CreateAttributeMappingCollection = null;
            CreateAttributeNames = null;
            CreateTemplateMapping = null;
            GetServiceHelper = null;
            CreateXmlFolder = null;
            CreateCompileService = null;
            CreateMetaData = null;
            CreateXmlService = null;
            CreateLeafElementInstance = null;
            DriverService = null;
            LeafCollectionObject = null;
        }
    }
}
