/*
 * Holds template mappings, each pairing a template node ID with an element name, and looks them up
 * in both directions using StringHelper.Equals with the same flags throughout. Open loads the
 * mappings for a template's type and version from the injected mapping service into this instance
 * and also returns a new collection built from them. Lookups need mappings from Open or from the
 * array constructor; with the default constructor alone, _mappings is null.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Unity;
using Unity;
using log4net;

using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base.Exceptions;
using VELTATIA.TRS.Common.Core.Interface;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
	public class MappingCollection : IMappingCollection
	{
		#region Dependency Declartion

		[Dependency]
		public System.Func<ITemplateMapping> TemplateMappingService { get; set; }

		[Dependency]
		public System.Func<ITemplateMapping[], IMappingCollection> CreateIMappingCollection { get; set; }

		#endregion

		#region Constructor

		protected IEnumerable<ITemplateMapping> _mappings = null;

		[InjectionConstructor]
		public MappingCollection() { }

		public MappingCollection(ITemplateMapping[] mappings)
		{
			_mappings = mappings;
		}

		#endregion

		#region Class Properties

		#endregion

		#region Class Method

		public virtual IMappingCollection Open(ITemplate template)
		{
			var mappings = TemplateMappingService().GetTemplateMappings(template.Type, template.Version);
			// This empty default means a null result from the service still yields an empty array.
			_mappings = new List<ITemplateMapping>();
			// OfType skips any stored value that is not an ITemplateMapping.
			if (mappings != null) _mappings = mappings.Values.OfType<ITemplateMapping>();
			return CreateIMappingCollection(_mappings.ToArray());
		}

		public virtual IList<string> GetTemplateNodeId(string elementName)
		{
			// The content-block element gets null rather than an empty list; any other name gets
			// every matching node ID, which may be none.
			if (StringHelper.Equals(elementName, "content-block", true, true, true)) return null;
			return _mappings.Where(mapping => StringHelper.Equals(mapping.ElementName, elementName, true, true, true)).Select(x=>x.TemplateNodeId).ToList();
		}

		/// <summary>
		/// Returns the first matching mapping's element name; with no match it logs and throws
		/// TemplateMappingNotFoundException.
		/// </summary>
		public virtual string GetElementName(string templateNodeId)
		{
			foreach (ITemplateMapping mapping in _mappings)
			{
				if (StringHelper.Equals(mapping.TemplateNodeId, templateNodeId, true, true, true)) return mapping.ElementName;
			}
			log.Error($"GetElementName throwing TemplateMappingNotFoundException for '{templateNodeId}'");
			throw new TemplateMappingNotFoundException(templateNodeId);
		}
		#endregion
		private static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public virtual void Dispose()
		{
			_mappings = null;
			TemplateMappingService = null;
			CreateIMappingCollection = null;
		}
	}
}
