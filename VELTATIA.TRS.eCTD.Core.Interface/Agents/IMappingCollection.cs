/*
 * Maps between template node ids and element names for the template passed to Open, in both
 * directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    public interface IMappingCollection : IDisposable
    {
        IMappingCollection Open(ITemplate template);
        string GetElementName(string templateNodeId);
        /// <summary>
        /// The reverse lookup returns a list, so one element name can map to several template node
        /// ids.
        /// </summary>
        IList<string> GetTemplateNodeId(string elementName);
    }
}
