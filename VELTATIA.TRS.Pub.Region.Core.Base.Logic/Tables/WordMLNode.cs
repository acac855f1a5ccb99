using System;
using Unity;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// XmlNode wrapper.
	/// </summary>
	public class WordMLNode
	{
		#region Constructors

		public WordMLNode() { }

		#endregion

		#region Private variables
        /// <summary>
        /// The processor and the vanish node are resolved lazily through factories. If a factory is
        /// null, the matching property returns null.
        /// </summary>
        private WordXmlProcessor _wordXmlProcessor = null;
        [Dependency]
        public Func<WordXmlProcessor> GetWordXmlProcessor { get; set; }
        protected WordXmlProcessor WordXmlProcessor { get { if (_wordXmlProcessor is null && GetWordXmlProcessor is not null) _wordXmlProcessor = GetWordXmlProcessor(); return _wordXmlProcessor; } }
        private WordMLVanishPropNode _wordMLVanishPropNode = null;
        public Func<WordMLVanishPropNode> GetWordMLVanishPropNode { get; set; }
        /// <summary>
        /// This property is used only for its Tag. The vanish factory has no Dependency attribute,
        /// so something must assign it explicitly.
        /// </summary>
        protected WordMLVanishPropNode WordMLVanishPropNode { get { if (_wordMLVanishPropNode is null && GetWordMLVanishPropNode is not null) _wordMLVanishPropNode = GetWordMLVanishPropNode(); return _wordMLVanishPropNode; } }
		protected XmlNode _node = null;
		protected WordMLDocument _owner = null;

		#endregion

		#region Public Method

		/// <summary>
		/// Initialize WordMLNode object from a WordML node.
		/// </summary>
		/// <param name="node">Native xml node object.</param>
		/// <param name="owner">WordMLDocument node belongs to.</param>
		public virtual void Initialize(XmlNode node, WordMLDocument owner)
		{
			_node = node;
			_owner = owner;
		}

		#endregion

		#region Public properties

		/// <summary>
		///  Gets the owner WordMLDocument.
		/// </summary>
		public WordMLDocument OwnerDocument
		{
			get { return _owner; }
		}

        /// <summary>
        /// Subclasses hide this null with their own element name, and GetChildElementWithType reads
        /// it through reflection.
        /// </summary>
        public static string Tag { get { return null; } }
		/// <summary>
		/// Gets the inner XmlNode.
		/// </summary>
		public XmlNode Node
		{
			get { return _node; }
		}

		#endregion
	}
}
