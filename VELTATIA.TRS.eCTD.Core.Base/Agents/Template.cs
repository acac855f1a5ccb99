/*
 * Wraps an eCTD template definition for a schema, finding it lazily in the region or ICH packages
 * and exposing its attributes, a compatibility test, its mappings and a node-extension template.
 * Collaborators arrive as Unity-injected factories, and the helper objects are created on first
 * use. Every Create overload ends in CreateTemplate, which calls the three-argument factory, so
 * subclasses can change construction in one place. Handle loads the definition on demand when only
 * a schema was given. Mappings are opened once and released by Dispose.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Exceptions;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using System;
using System.Linq;
using Unity;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
    public class Template : ITemplate, IDisposable
    {
        private IServiceHelper _serviceHelper;
        private IObjectGenerator _objectGenerator;

        [Dependency()]
        public Func<IMappingCollection> CreateMappingCollection { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Returns null when no factory was injected; NodeExtension dereferences it without a
        /// check.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        #region ITemplate implement

        [Dependency()]
        public Func<IConfigurationSettings, ISchema, IEctdTemplate, ITemplate> CreateTemplate3Param { get; set; }

        [Dependency()]
        public Func<IAgentApplication> CreateAgentApplication { get; set; }

        [Dependency()]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        /// <summary>
        /// Created on first use, as ServiceHelper is; only the ICH branch of GetEctdTemplate needs
        /// it.
        /// </summary>
        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }

        #endregion ITemplate implement

        #region Variables

        /// <summary>
        /// Not readonly, because Handle fills it lazily.
        /// </summary>
        protected IEctdTemplate _template = null;
        protected readonly IConfigurationSettings _settings = null;
        protected readonly ISchema _regional = null;

        private ITemplate _nodeExtension = null;

        protected IMappingCollection _mappings = null;

        #endregion Variables

        #region Construtors

        public Template() { }

        public Template(IEctdTemplate template)
        {
            this._template = template;
        }

        public Template(IConfigurationSettings settings, ISchema regional)
        {
            this._settings = settings;
            this._regional = regional;
        }

        public Template(IConfigurationSettings settings, ISchema regional, IEctdTemplate template) : this(settings, regional)
        {
            this._template = template;
        }

        #endregion Construtors

        #region ITemplate implement.

        /// <summary>
        /// A missing definition becomes TemplateNotFoundException here rather than a wrapper with a
        /// null handle.
        /// </summary>
        public virtual ITemplate Create(IConfigurationSettings settings, ISchema regional)
        {
            var xml = this.GetEctdTemplate(regional);

            if (xml != null)
            {
                return this.CreateTemplate(settings, regional, xml);
            }

            throw new TemplateNotFoundException(regional);
        }

        /// <summary>
        /// Takes its settings from the ambient context instead of a caller-supplied value.
        /// </summary>
        public virtual ITemplate Create(ISchema schema)
        {
            return this.Create(Context.CurrentContext.CurrentSettings, schema);
        }

        public virtual ITemplate Create(IConfigurationSettings settings, ISchema regional, IEctdTemplate template)
        {
            return this.CreateTemplate(settings, regional, template);
        }

        /// <summary>
        /// The lookup runs only when a schema was supplied; with neither a template nor a schema
        /// this returns null, and Type, Name, Category and Version then fail.
        /// </summary>
        public IEctdTemplate Handle
        {
            get
            {
                if (_template == null && _regional != null)
                {
                    _template = GetEctdTemplate(_regional);
                }
                return _template;
            }
        }

        public virtual ITemplate NodeExtension
        {
            get
            {
                if (_nodeExtension == null)
                {
                    // The as-cast yields null if the manager's template is of another type, and
                    // that null is still passed to the factory.
                    IEctdTemplate nodeExt = ServiceHelper.TemplateManager.NodeExtensionTemplate as IEctdTemplate;

                    _nodeExtension = this.CreateTemplate(this._settings, this._regional, nodeExt);
                }
                // A null result is not cached, so the next read tries the creation again.
                if (_nodeExtension == null) throw new Exception("NODE EXTENSION");
                return _nodeExtension;
            }
        }

        #endregion ITemplate implement.

        public virtual string Type
        {
            get
            {
                return this.Handle.Type;
            }
        }

        public virtual string Name
        {
            get
            {
                return this.Handle.Name;
            }
        }

        public virtual string Category
        {
            get
            {
                return this.Handle.Category;
            }
        }

        public virtual string Version
        {
            get
            {
                return this.Handle.Version;
            }
        }

        /// <summary>
        /// Reads the field directly and so does not trigger Handle's lazy lookup; an empty ID is
        /// returned as null.
        /// </summary>
        public virtual string NodeId
        {
            get
            {
                var id = _template.ParentTemplateNodeID;
                if (string.IsNullOrEmpty(id))
                    return null;
                else
                    return id;
            }
        }

        #region Mapping

        /// <summary>
        /// Two wrappers around the same handle are compatible outright. Otherwise Category and then
        /// Type must match by ordinal string equality, with a null handle and an empty string both
        /// counting as null. Example: Category "" against a null handle matches, but Type "A"
        /// against "a" does not.
        /// </summary>
        public virtual bool IsCompatible(ITemplate template)
        {
            if (this.Handle == template.Handle) return true;

            var x1 = (this.Handle == null ? null : this.Category);
            var y1 = (template.Handle == null ? null : template.Category);

            if (x1 != null && x1.Length == 0) x1 = null;
            if (y1 != null && y1.Length == 0) y1 = null;

            if (x1 != y1) return false;

            var x2 = (this.Handle == null ? null : this.Type);
            var y2 = (template.Handle == null ? null : template.Type);

            if (x2 != null && x2.Length == 0) x2 = null;
            if (y2 != null && y2.Length == 0) y2 = null;

            if (x2 != y2) return false;

            return x2 == y2;
        }

        /// <summary>
        /// Opened on first access with this template as its owner and kept until Dispose.
        /// </summary>
        public virtual IMappingCollection Mappings
        {
            get
            {
                return _mappings ?? (_mappings = this.CreateMappingCollection().Open(this));
            }
        }

        #endregion Mapping

        #region Override method

        protected virtual ITemplate CreateTemplate(IConfigurationSettings setting, ISchema regional, IEctdTemplate template)
        {
            return CreateTemplate3Param(setting, regional, template);
        }

        /// <summary>
        /// Regional schemas take the first REGIONAL template matching the schema's name and DTD
        /// version from the region package. Other schemas use the ICH package for the schema's DTD
        /// version and take the first ICH template under a relative path configured for the current
        /// regional name and version. The null-conditional operators turn a missing package into a
        /// null result, which Create reports as not found.
        /// </summary>
        protected virtual IEctdTemplate GetEctdTemplate(ISchema schema)
        {
            IEctdTemplate template;

            if (schema.IsRegional)
            {
                var mef = CreateAgentApplication().FindRegionMefPackage(schema.Name, schema.DtdVersion) as Common.Region.Core.Package.Interface.IServerMefPackage;

                template = mef?.EctdTemplate?.GetEctdTemplatesByCategory(TemplateCategoryEnum.REGIONAL.ToString(), schema.Name, schema.DtdVersion).FirstOrDefault();
            }
            else
            {
                var settings = Context.CurrentContext.CurrentSettings;
                var mef = CreateAgentApplication().FindRegionMefPackage(settings.RegionalName, settings.RegionalDtdVersion) as Common.Region.Core.Package.Interface.IServerMefPackage;

                var ichMef = CreateAgentApplication().FindIchMefPackage(schema.DtdVersion) as Common.ICH.Package.Interface.IServerMefPackage;

                // This configured path fills the argument slot that the regional branch fills with
                // the schema name.
                var relativePath = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", settings.RegionalName, settings.RegionalDtdVersion, TemplateCategoryEnum.ICH.ToString());

                template = ichMef?.EctdTemplate?.GetEctdTemplatesByCategory(TemplateCategoryEnum.ICH.ToString(), relativePath, schema.DtdVersion).FirstOrDefault();
            }

            return template;
        }

        #endregion Override method

        /// <summary>
        /// Only the mappings are released, and only if they were ever opened.
        /// </summary>
        public virtual void Dispose()
        {
            _mappings?.Dispose();
        }
    }
}
