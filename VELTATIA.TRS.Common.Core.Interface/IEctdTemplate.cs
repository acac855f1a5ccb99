using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// A template that may have a parent template and child templates, and can be cloned and
    /// ordered.
    /// </summary>
    public interface IEctdTemplate : IDbObject, IWCFObject<EctdTemplate>, ITemplate, INamedObject, IIdObject, IDisposable, ICloneable, IComparable
    {
        string ParentTemplateNodeID { get; set; }
        string TemplateXml { get; set; }
        /// <summary>
        /// Read-only collection reference; callers cannot replace it.
        /// </summary>
        StringCollection MetadataVariables { get; }
        IEctdTemplate Parent { get; set; }
        IList<string> TemplateHolderNodeIDs { get; }
        string Title { get; }
        bool IsAdvancedTemplate { get; set; }
        string SectionName { get; set; }
        string ReadHeaderTemplateInfo(XmlDocument xmlDoc, string attrName);
        CollectionBase Templates { get; }
        string GetTemplateNodeId(string xPath);
        string GetElementName(string templateNodeId);
        string GetLastestRegionalTemplateVersion(string region);
        /// <summary>
        /// Type and version are passed as strings on every lookup.
        /// </summary>
        IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory(string category, string type, string version);
        IEnumerable<IEctdTemplate> GetEctdTemplates(string templateType, string version, string parentTemplateNodeId);
        IEnumerable<IEctdTemplate> GetEctdTemplates(string templateType, string version);
        IEctdTemplate GetEctdTemplateById(long id);
        INodeGroup CreateNodeGroup();
        /// <summary>
        /// Creation is a settable delegate, so the factory can be swapped.
        /// </summary>
        Func<IEctdTemplate> CreateNewEctdTemplate { get; set; }
        IEctdTemplate GetEctdTemplate(string category, string templateName, IEctdTemplate parentTemplate);
        /// <summary>
        /// Two lookups: relative to a parent template, or by type and version.
        /// </summary>
        IEctdTemplate GetEctdTemplate(string category, string templateName, string type, string version);
        IEctdTemplate GetNodeExtensionTemplate();
        bool IsTemplateForGroupSubmission(string templateName);
    }
}
