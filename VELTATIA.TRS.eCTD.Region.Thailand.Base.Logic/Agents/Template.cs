using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Agents;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic.Agents
{
    /// <summary>
    /// Template agent for this region. Every constructor passes its arguments straight to the core
    /// template, so any setup happens in the base class.
    /// </summary>
    public class Template : Core.Base.Logic.Agents.Template
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Template"/> class.
        /// </summary>
        public Template() : base() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="Template"/> class.
        /// </summary>
        /// <param name="template">The template.</param>
        public Template(IEctdTemplate template) : base(template) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Template"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="regional">The regional.</param>
        public Template(IConfigurationSettings settings, ISchema regional) : base(settings, regional) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Template"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="regional">The regional.</param>
        /// <param name="template">The template.</param>
        public Template(IConfigurationSettings settings, ISchema regional, IEctdTemplate template) : base(settings, regional, template) { }
    }
}
