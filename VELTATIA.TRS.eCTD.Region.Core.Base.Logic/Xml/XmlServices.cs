using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Unity;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Xml
{
    /// <summary>
    /// Region-level XML services; every document is built through the injected factory delegates,
    /// so swapping a registration changes the concrete regional document type.
    /// </summary>
    public class XmlServices : eCTD.Core.Base.Xml.XmlServices
    {
        /// <summary>
        /// Unity fills these properties after construction, so none of them may be used from a
        /// constructor.
        /// </summary>
        [Dependency]
        public Func<IXmlSubmission, XmlDocument, ISchema, IRegionalXmlDocument> CreateRegionalXmlDocumentInstant { get; set; }
        [Dependency]
        public Func<IXmlSubmission, IFile, IRegionalXmlDocument> CreateRegionalXmlDocumentWithFile { get; set; }
        [Dependency]
        public Func<IConfigurationSettings, IFile, WCF.DMS.Domain.DocumentType, IRegionalXmlDocument> CreateRegionalXmlDocumentWithDocumentType { get; set; }
        [Dependency]
        public Func<IXmlSubmission, IRegionalXmlDocument> CreateRegionalXmlDocumentWithXmlSubmission { get; set; }

        [Dependency]
        public Func<IFile> FileService { get; set; }
        [Dependency]
        public Func<string, IFilePath> CreateFilePathWith1Params { get; set; }
        /// <summary>
        /// Resolved on each use, so the regional file path comes from whatever instance the
        /// container returns at that moment.
        /// </summary>
        [Dependency]
        public Func<Region.Core.Base.Interface.IServerRegionDtd> ServerRegionDtd { get; set; }
        
        /// <summary>
        /// open regional xml
        /// </summary>
        /// <param name="xmlSubmission">reference for xml submission</param>
        /// <param name="submissionPath">submission path</param>
        /// <param name="pathRegionalFromIndexFile">path regional file from index file</param>
        /// <returns>regional xml document</returns>
        public override IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission, IDirectoryPath submissionPath, string pathRegionalFromIndexFile)
        {
            if (xmlSubmission == null) throw new ArgumentNullException("xmlSubmission");
            if (submissionPath == null) throw new ArgumentNullException("submissionPath");

            var settings = xmlSubmission.Settings;
            // The path from the index file is used as given; submissionPath is checked for null
            // but not combined with it.
            var filePath = CreateFilePathWith1Params(pathRegionalFromIndexFile);
            var file = FileService().Open(settings, filePath);

            // A file that cannot be opened yields null rather than an exception, so callers must
            // check the result.
            return (file != null ? CreateRegionalXmlDocumentWithFile(xmlSubmission, file) : null);
        }

        /// <summary>
        /// create new regional document
        /// </summary>
        /// <remarks>
        /// this will be used mainly when creating the
        /// master index document
        /// </remarks>
        /// <param name="xmlSubmission">reference for xml submission</param>
        /// <param name="schema">schema</param>
        /// <returns>regional xml document</returns>
        public override IRegionalXmlDocument CreateRegionalXmlDocument(IXmlSubmission xmlSubmission, ISchema schema)
        {
            var document = this.InitializeXmlTemplate(schema);

            return CreateRegionalXmlDocumentInstant(xmlSubmission, document, schema);
        }

        /// <summary>
        /// create empty regional file
        /// </summary>
        /// <param name="xmlSubmission">reference for xml submission</param>
        /// <param name="schema">schema</param>
        /// <returns>regional xml document</returns>
        public override IRegionalXmlDocument CreateEmptyRegionalXmlDocument(IXmlSubmission xmlSubmission, ISchema schema)
        {
            // Builds a document holding only an empty backbone root, with no template content from
            // the schema.
            var document = new XmlDocument();
            var sb = new StringBuilder();

            // The XML declaration and the line break are written before the root, so a saved file
            // starts with a declaration line.
            sb.Append("<?xml version=\"1.0\"?>");
            sb.Append("\r\n");
            sb.Append("<backbone></backbone>");

            document.LoadXml(sb.ToString());

            return CreateRegionalXmlDocumentInstant(xmlSubmission, document, schema);
        }

        /// <summary>
        /// create new regional document from index xml
        /// </summary>
        /// <param name="index">index xml</param>
        /// <returns>regional xml document</returns>
        public override IRegionalXmlDocument CreateRegionalXmlDocument(IIndexXmlDocument index)
        {
            if (index == null) throw new ArgumentNullException("index");

            // A submission that is not an IXmlSubmission reaches the factory as null through the
            // "as" cast.
            return CreateRegionalXmlDocumentWithXmlSubmission(index.Submission as IXmlSubmission);
        }

        /// <summary>
        /// open a regional document from a settings object
        /// </summary>
        /// <remarks>
        /// this will be the main mechanism for
        /// instanciating and from a command line
        /// app or service where this library will
        /// have to operate without an existing
        /// submission reference
        /// </remarks>
        /// <param name="settings">settings object</param>
        /// <param name="submissionPath">submission path</param>
        /// <param name="documentType">document</param>
        /// <returns>regional xml document</returns>
        public override IRegionalXmlDocument OpenRegionalXmlDocument(IConfigurationSettings settings, IDirectoryPath submissionPath, WCF.DMS.Domain.DocumentType documentType)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            if (submissionPath == null) throw new ArgumentNullException("submissionPath");

            // No label set is passed here, while the overload taking an xml submission passes an
            // empty array; the two may resolve paths differently.
            var regionalFilePath = submissionPath.Combine(ServerRegionDtd().FilePath, true, documentType, null);
            var regionalFile = FileService().Open(settings, regionalFilePath);

            // Unlike the other overloads, a null regionalFile is still handed to the factory.
            return CreateRegionalXmlDocumentWithDocumentType(settings, regionalFile, documentType);
        }

        /// <summary>
        /// open a regional document from a xml submission
        /// </summary>
        /// <remarks>
        /// this will be the main mechanism for
        /// instanciating and from a command line
        /// service where this library will
        /// have to operate without an existing
        /// submission reference
        /// </remarks>
        /// <param name="xmlSubmission">xml submission</param>
        /// <param name="submissionPath">submission path</param>
        /// <returns>regional xml document</returns>
        public override IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission, IDirectoryPath submissionPath)
        {
            if (xmlSubmission == null) throw new ArgumentNullException("xmlSubmission");
            if (submissionPath == null) throw new ArgumentNullException("submissionPath");

            // Application must be set on the submission, or this line throws a
            // NullReferenceException.
            var applicationType = xmlSubmission.Application.DocumentType;
            var settings = xmlSubmission.Settings;
            var regionalFilePath = submissionPath.Combine(ServerRegionDtd().FilePath, true, applicationType, new WCF.DMS.Domain.Label[0]);
            var regionalFile = FileService().Open(settings, regionalFilePath);

            return regionalFile != null ? CreateRegionalXmlDocumentWithFile(xmlSubmission, regionalFile) : null;
        }

        /// <summary>
        /// open a regional document from an xml submission
        /// </summary>
        /// <remarks>
        /// this will be the main mechanism for
        /// instanciating and from a command line
        /// app or service where this library will
        /// have to operate without an existing
        /// submission reference
        /// </remarks>
        /// <param name="xmlSubmission">xml submission</param>
        /// <returns>regional xml document</returns>
        public override IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission)
        {
            // The null check only applies here; the out-exception overload passes a null
            // submission straight through.
            if (xmlSubmission == null) throw new ArgumentNullException("xmlSubmission");

            return CreateRegionalXmlDocumentWithXmlSubmission(xmlSubmission);
        }

        /// <summary>
        /// open a regional document from a xml submission
        /// </summary>
        /// <remarks>
        /// this will be the main mechanism for
        /// instanciating and from a command line
        /// service where this library will
        /// have to operate without an existing
        /// submission reference
        /// </remarks>
        /// <param name="xmlSubmission">xml submission</param>
        /// <param name="exception">exception (out)</param>
        /// <returns>regional xml document</returns>
        public override IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission, out Exception exception)
        {
            try
            {
                // Set before the call so that exception is always assigned on the success path.
                exception = null;

                return CreateRegionalXmlDocumentWithXmlSubmission(xmlSubmission);
            }
            catch (Exception ex)
            {
                // Any failure is captured instead of thrown; callers tell the cases apart by a
                // null result with a non-null exception.
                exception = ex;
            }

            return null;
        }
    }
}
