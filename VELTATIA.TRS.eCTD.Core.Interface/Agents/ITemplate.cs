/*
 * Describes a template built from a schema, optionally with configuration settings and a wrapped
 * IEctdTemplate. It exposes the template's type, name, category, version and node id, a
 * node-extension template and the mapping collection between template node ids and element names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;

    public interface ITemplate : IDisposable
    {
        /// <summary>
        /// Of the three Create overloads, only the third receives an IEctdTemplate, the same type
        /// that Handle returns.
        /// </summary>
        ITemplate Create(IConfigurationSettings settings, ISchema regional);
        ITemplate Create(ISchema schema);
        ITemplate Create(IConfigurationSettings settings, ISchema regional, IEctdTemplate template);
        IEctdTemplate Handle { get; }
        ITemplate NodeExtension { get; }
        string Type { get; }
        string Name { get; }
        string Category { get; }
        string Version { get; }
        string NodeId { get; }
        /// <summary>
        /// Compares one template with another, much as IProperties compares property sets.
        /// </summary>
        bool IsCompatible(ITemplate template);
        IMappingCollection Mappings { get; }
    }
}
