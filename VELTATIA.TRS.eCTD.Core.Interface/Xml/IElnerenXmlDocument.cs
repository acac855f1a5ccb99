/*
 * Describes an XML document of the ELNEREN kind. Beyond the base XML document it exposes title,
 * study id, file name and schema, the category and doc-content elements, and the agent leaf it
 * belongs to. Validate takes no arguments and returns void. The logger is a settable property on
 * the document rather than a parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

    public interface IElnerenXmlDocument : IXmlDocument
    {
        string Title { get; }
        string StudyId { get; }
        IEnumerable<IXmlElement> Categories { get; }
        IEnumerable<IXmlElement> DocContents { get; }
        string FileName { get; }
        ISchema Schema { get; }
        void Validate();
        ILeaf Leaf { get; }
        ILogger Logger { get; set; }
    }
}
