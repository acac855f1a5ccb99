/*
 * Factory and opener for the backbone XML documents of a submission. An XML template is built from
 * a schema, and an R022 index document is created from that template. An index document is opened
 * either from settings, a path and a document type, or from an XML submission. Regional documents
 * are created from a submission and schema or from an index, or opened through several overloads.
 * ELNEREN elements can be listed from an index, and instances are disposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IXmlSubmission = VELTATIA.TRS.eCTD.Core.Interface.Xml.IXmlSubmission;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;

    public interface IXmlServices : IDisposable
    {
        /// <summary>
        /// Returns a plain XmlDocument, which is the type CreateIndexR022XmlDocument takes as its
        /// argument.
        /// </summary>
        global::System.Xml.XmlDocument InitializeXmlTemplate(ISchema schema);
        IIndexR022XmlDocument CreateIndexR022XmlDocument(global::System.Xml.XmlDocument xmlTemplate);
        IIndexXmlDocument OpenIndexXmlDocument(IConfigurationSettings settings, IDirectoryPath submissionPath, DocumentType documentType);
        IIndexXmlDocument OpenIndexXmlDocument(IXmlSubmission xmlSubmission, IDirectoryPath submissionPath);
        IRegionalXmlDocument CreateRegionalXmlDocument(IXmlSubmission xmlSubmission, ISchema schema);
        /// <summary>
        /// Builds the regional document from an already available index document instead of from a
        /// submission and schema.
        /// </summary>
        IRegionalXmlDocument CreateRegionalXmlDocument(IIndexXmlDocument index);
        IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission, IDirectoryPath submissionPath, string pathRegionalFromIndexFile);
        IRegionalXmlDocument OpenRegionalXmlDocument(IConfigurationSettings settings, IDirectoryPath submissionPath, DocumentType documentType);
        IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission, IDirectoryPath submissionPath);
        IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission);
        /// <summary>
        /// Unlike the other opening overloads, this one also hands an exception back through its
        /// out parameter.
        /// </summary>
        IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission, out Exception exception);
        IEnumerable<IElnerenElement> GetElnerenElements(IIndexXmlDocument index);
        IIndexXmlDocument CreateEmptyIndexXmlDocument(IXmlSubmission xmlSubmission, ISchema regional);
    }
}
