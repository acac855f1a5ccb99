/*
 * Declares fetching a leaf's document: GetDocument returns a GetDocumentResult and writes the
 * target through a ref string. Compiled paths can be resolved for one leaf or a whole submission,
 * and XML leaves get separate processing within a session folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface.Enums;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    using ISubmission = VELTATIA.TRS.Common.Core.Interface.ISubmission;

    public interface IDocViewDocument
    {
        IList<string> Messages { get; set; }
        DmsFile DmsFile { get; set; }
        /// <summary>
        /// sTarget is ref, so the implementation sees its incoming value and the caller sees any
        /// replacement after the call returns.
        /// </summary>
        VELTATIA.TRS.eCTD.Core.Interface.Enums.GetDocumentResult GetDocument(VELTATIA.TRS.Common.Core.Interface.ILeafObject leaf, ref string sTarget);
        string GetCompiledPath(ILeafObject leaf);
        void ProcessForXmlLeaves(ILeafObject leaf, string sessionFolder, ref string sTarget);
        string GetSubmissionCompiledPath(ISubmission submission);
    }
}
