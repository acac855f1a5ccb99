#region Using Directives

using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd.Logic;
using VELTATIA.TRS.Viewer.Ectd.Region.Interface;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

#endregion Using Directives

namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
	public abstract class Ectd4XmlParser : XmlProcessing
	{
		#region Fields

		#region protected _languageCode

		protected string _languageCode = "en";

		#endregion protected _languageCode

		#region protected _expandNode

		protected string _expandNode = "";

		#endregion protected _expandNode

		#region protected _processModule

		protected string[] _processModule = null;

		#endregion protected _processModule

		#region protected _readMode

		protected VELTATIA.TRS.Viewer.Ectd.Entity.ReadModeType _readMode = VELTATIA.TRS.Viewer.Ectd.Entity.ReadModeType.GetAll;

		#endregion protected _readMode

		#region protected _processingMode

		protected VELTATIA.TRS.Viewer.Ectd.Entity.EctdProcessMode _processingMode = VELTATIA.TRS.Viewer.Ectd.Entity.EctdProcessMode.Normal;

		#endregion protected _processingMode

		#region last reference leaf

		protected Dictionary<string, VELTATIA.TRS.Viewer.Ectd4.Region.Entity.Ectd4Leaf> LeafReferences = new Dictionary<string, VELTATIA.TRS.Viewer.Ectd4.Region.Entity.Ectd4Leaf>();

		#endregion last reference leaf

		#region protected ReferenceObjectSortOrders

		protected virtual Dictionary<string, int> ReferenceObjectSortOrders { get; } = new Dictionary<string, int>();

		#endregion protected ReferenceObjectSortOrders

		#region CurrentUser

		private TrsVwrUser _currentUser = null;

		#endregion CurrentUser

		#endregion Fields

		#region Constructor

		protected Ectd4XmlParser()
		{
		}

		#endregion Constructor

		#region Constant

		protected const string EmptyCOU = "EmptyCOU";
		protected const string ICH_Keyword_Type_11 = "ich_keyword_type_11";
		protected const string US_FORM_TYPE = "us_form_type";
		protected const string METADATA_NULL_VALUE = "[NULL]";

		protected static Dictionary<string, string> LeafOperationDictionary = new Dictionary<string, string>()
		{
			{ "active", "new" },
			{ "suspended", "delete" },
			{ "replace", "replace" },
			{ "reuse", "reuse" }
		};

		#endregion Constant

		#region Abstract Property
		protected abstract Ectd4TemplateIds TemplateNodeIdMapping { get; }

		protected abstract string[] Modules { get; }

		#endregion Abstract Property

		#region Abstract Methods
		protected abstract void ProcessSpecialNode(Submission submission, string metadataName, List<string> metadatas, string node);

		protected abstract string GetModuleCode(string module);

		/// <summary>
		/// Process the management Information and submission Description.
		/// Include XML nodes:
		///		documentSequenceNumber
		///		id/root
		///		effectiveTime/value
		///		responsiblePerson/name
		/// </summary>
		/// <param name="submission">The submisison need to store the management information.</param>
		/// <param name="xmlDocument">xml document of the region.</param>
		protected abstract void ProcessMetadata(Submission submission, XDocument xmlDocument);

		#endregion Abstract Methods

		#region virtual property : SpecialNodes

		protected virtual string[] SpecialNodes { get; }

		#endregion virtual property : SpecialNodes

		#region Protected MetadataCaching

		/// <summary>
		/// Gets or sets Metadata Caching class
		/// </summary>
		protected virtual MetadataCaching MetadataCaching { get; set; }

		#endregion Protected MetadataCaching

		#region Protected MetadataParser

		/// <summary>
		/// Gets or sets Metadata parser . Because of the Mutiple region have been design in the system, each region should have different Meta Data parser.
		/// </summary>
		protected virtual IMetadataParser MetadataParser { get; set; }

		#endregion Protected MetadataParser

		#region BL Methods

		/// <summary>
		/// Get the current user from the trustcontext
		/// </summary>
		private TrsVwrUser CurrentUser
		{
			get
			{
				if (_currentUser == null)
				{
					var authenticationService = DIContainerAccess.Instance.Resolve<IAuthenticationService>();
					_currentUser = authenticationService.User as TrsVwrUser;
				}
				return _currentUser;
			}
		}

		#region Process Methods

		#region protected virtual void ProcessMetadataAndContent(Submission submission, XmlDocument xmlDocument, string expandNode)

		// ProcessMetadata(), ProcessFirstLevel() and ProcessContent().We got these methods because most of the codes in these methods is in common and some codes in following  methods are not in common.Just for reduce duplicated codes.
		protected virtual void ProcessMetadataAndContent(Submission submission, XDocument xmlDocument, string expandNode, int nextLeaf)
		{
			ProcessMetadata(submission, xmlDocument);

			// An empty expand node without leaf-children mode loads only the top module level.
			// Everything else expands the requested node.
			if (string.IsNullOrEmpty(expandNode) && _readMode != ReadModeType.GetLeafChildren)
				ProcessFirstLevel(submission, xmlDocument);
			else
				ProcessContent(submission, xmlDocument, expandNode, nextLeaf);
		}

		#endregion protected virtual void ProcessMetadataAndContent(Submission submission, XmlDocument xmlDocument, string expandNode)

		#region protected virtual XElement GetXmlSingleNode(XElement parentXmlNode, string xPath)

		/// <summary>
		/// Support namespace
		/// </summary>
		/// <param name="parentXmlNode"></param>
		/// <param name="xPath"></param>
		/// <returns></returns>
		protected virtual XElement GetXmlSingleNode(XElement parentXmlNode, string xPath)
		{
			if (parentXmlNode == null)
			{
				return null;
			}
			XElement result = null;
			if (_nsmgr != null)
			{
				result = parentXmlNode.XPathSelectElement(GetPathWithNamespace(xPath), _nsmgr);
			}
			else
			{
				result = parentXmlNode.XPathSelectElement(xPath);
			}
			return result;
		}

		#endregion protected virtual XElement GetXmlSingleNode(XElement parentXmlNode, string xPath)

		#region public int GetMaxNumberOfNodesToProccessing()

		/// <summary>
		/// Get max number of nodes to process each request from client
		/// </summary>
		/// <returns></returns>
		public int GetMaxNumberOfNodesToProccessing()
		{
			// The default is 800. A config value that is not numeric throws.
			return int.Parse(ViewerAppSettings.GetViewerConfigValue("MaxNumberOfNodesToProccessing", "800"));
		}

		#endregion public int GetMaxNumberOfNodesToProccessing()

		/// <summary>
		/// XElement <code code="_104753_/_Module_3/_3.2/_3.2.P/_3.2.P.1/" codeSystem="2.16.840.1.113883.3.989.2.1.1.19"> 
		///				<nameCode code="_Module_3" codeSystem="2.16.840.1.113883.3.989.2.1.1.19"><originalText>Summary of Quality Overall</originalText></nameCode> 
		///				<referencedBy typeCode="REFR">
		///					<keyword> 
		///						<code code="nn_type" codeSystem="2.16.840.1.113883.3.989.5.2.2.2.5"/>
		///					</keyword> 
		///				</referencedBy>
		///				<referencedBy typeCode="REFR">
		///					<keyword> 
		///						<code code="ich_application_type_ctd_mod_3" codeSystem="2.16.840.1.113883.3.989.5.2.2.2.5"/>
		///					</keyword> 
		///				</referencedBy> 
		///			</code> 
		///  Format of exampleExpand node is : xpath_PH_Value
		///  xPath (xpath_PH_Value.Format is: _104753__Module_3._3.2.P._3.2.P.1) is code combined by _Namecode.code + _. is "." + xmlNode_PH_Value.Format is: nn_type.ich_application_type_ctd_mod_3 ) is code combined by child node referencedBy.keyword.code val + "." .)
		/// Use dictionary word to translate code. 
		/// </summary>
		/// <param name="componentOf1"></param>
		/// <param name="codeXml"></param>
		/// <param name="expandNode"></param>
		/// <returns></returns>
		protected virtual bool IsCurrentMetadata(XElement codeXml, string expandNode, XElement componentOf1)
		{
			var codes = new List<string>();
			var xElements = GetXmlNodes(codeXml, XMLNodeName.REFERENCEDBY);
			string xpath;
			foreach (XElement xmlNode in xElements)
			{
				var kWCode = GetXmlSingleNode(GetXmlSingleNode(xmlNode, XMLNodeName.KEYWORD), XMLNodeName.CODE);
				if (kWCode == null)
					continue;
				var code = kWCode.GetAttributeValueInXmlNode(XMLNodeName.CODE);
				codes.Add(code);
			}
			if (codes.Count() == 0) return false;
			// Keyword codes are sorted before they are joined with ".", so the expand key does not
			// depend on the order of referencedBy elements in the XML. Example: codes nn_type and
			// ich_application_type_ctd_mod_3 give "ich_application_type_ctd_mod_3.nn_type".
			xpath = string.Join(EctdConstant.PERIOD, codes.OrderBy(k => k));

			if (expandNode == xpath) return true;

			return false;
		}

		/// <summary>
		/// XElement <code code="_104753_/_Module_3/_3.2/_3.2.P/_3.2.P.1/" codeSystem="2.16.840.1.113883.3.989.2.1.1.19"> 
		///				<nameCode code="_Module_3" codeSystem="2.16.840.1.113883.3.989.2.1.1.19"><originalText>Summary of Quality Overall</originalText></nameCode> 
		///				<referencedBy typeCode="REFR">
		///					<keyword> 
		///						<code code="nn_type" codeSystem="2.16.840.1.113883.3.989.5.2.2.2.5"/>
		///					</keyword> 
		///				</referencedBy>
		///				<referencedBy typeCode="REFR">
		///					<keyword> 
		///						<code code="ich_application_type_ctd_mod_3" codeSystem="2.16.840.1.113883.3.989.5.2.2.2.5"/>
		///					</keyword> 
		///				</referencedBy> 
		///			</code> 
		/// xPath (xpath_PH_Value.Format is: _104753__Module_3._3.2.P._3.2.P.1) is code combined by _Namecode.code + _. is "." + xmlNode_PH_Value.Format is: nn_type.ich_application_type_ctd_mod_3 ) is code combined by child node referencedBy.keyword.code val + "." .)
		/// Use dictionary word to translate code. 
		/// </summary>
		/// <param name="componentOf1"></param>
		/// <param name="codeXml"></param>
		/// <param name="expandNode"></param>
		/// <returns></returns>
		protected virtual bool IsCurrentCDisFolder(XElement codeXml, string expandNode, XElement componentOf1)
		{
			var strCode = string.Empty;
			var xElements = GetXmlNodes(codeXml, XMLNodeName.REFERENCEDBY);
			foreach (XElement xmlNode in xElements)
			{
				var kWCode = GetXmlSingleNode(GetXmlSingleNode(xmlNode, XMLNodeName.KEYWORD), XMLNodeName.CODE);
				if (kWCode == null)
					continue;
				var code = kWCode.GetAttributeValueInXmlNode(XMLNodeName.CODE);

				if (code == expandNode)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// XElement <code code="_104753_/_Module_3/_3.2/_3.2.P/_3.2.P.1/" codeSystem="2.16.840.1.113883.3.989.2.1.1.19"/> 
		/// Get code value, get xml XPath value of Code node. xPath = "_104753_/_Module_3/_3.2/_3.2.P/_3.2.P.1/" and expandNode = "_104753_/_Module_3/_3.2/_3.2.P".
		/// </summary>
		/// Decide if the xml node belong to module
		/// <param name="codeXml"></param>
		/// Considering: if xml node belong to its Parent
		/// <param name="parentNodeCode"></param>
		/// <returns></returns>
		private bool IsNodeBelongToParentNode(XElement codeXml, string parentNodeCode)
		{
			var xmlName = codeXml.GetXmlNodeName();
			if (string.Compare(xmlName, XMLNodeName.CODE) != 0) return false;
			var code = codeXml.GetAttributeValueInXmlNode(XMLNodeName.CODE);

			//Consider node has mutil child node, if paramenter has (_Module_2__., Code attribute should equal Module 2._.)
			if (!code.StartsWith(parentNodeCode + EctdConstant.PERIOD)) return false;
			var valueLevels = code.Split(EctdConstant.PERIOD_CHAR);
			//_104753__Module_3._3.2.P._3.2.P.1._3.2.P.1.0_.
			if (valueLevels.Length == 0 || valueLevels[0].Length <= 1) return false;
			var paramLevels = parentNodeCode.Split(EctdConstant.PERIOD_CHAR);
			// Matches only direct children: the code must start with parent + "." and have exactly
			// one more period-separated segment. Example: parent "a.b" matches "a.b.c" but not
			// "a.b.c.d".
			if ((valueLevels.Length) == (paramLevels.Length + 1))
				return true;
			return false;
		}

		/// <summary>
		/// XElement <code code="_104753_/_Module_3/_3.2/_3.2.P/_3.2.P.1/" codeSystem="2.16.840.1.113883.3.989.2.1.1.19"/>
		/// Get code value, get xml XPath value of Code node. xPath = "_104753_/_Module_3/_3.2/_3.2.P/_3.2.P.1/" and expandNode = "_104753_/_Module_3/_3.2/_3.2.P".
		/// </summary>
		/// <param name="codeXml"></param>
		/// <param name="expandNode"></param>
		/// <returns></returns>
		private bool IsCurrrentNode(XElement codeXml, string expandNode)
		{
			var xmlName = codeXml.GetXmlNodeName();
			if (string.Compare(xmlName, XMLNodeName.CODE) != 0) return false;
			var code = codeXml.GetAttributeValueInXmlNode(XMLNodeName.CODE);
			if (string.Compare(code, expandNode) == 0) return true;
			return false;
		}

		/// <summary>
		/// Get code value, get xml XPath value of Code node. xPath = "_104753_/_Module_3/_3.2/_3.2.P/_3.2.P.1/" and expandNode = "_104753_/_Module_3/_3.2/_3.2.P".
		/// </summary>
		/// Decide if the xml node belong to module
		/// <param name="codeXml"></param>
		/// Considering: if xml node belong to its Parent
		/// <param name="parentNodeCode"></param>
		/// <returns></returns>
		protected virtual bool IsSubNodeBelongToParentNode(XElement codeXml, string parentNodeCode)
		{
			var xmlName = codeXml.GetXmlNodeName();
			if (string.Compare(xmlName, XMLNodeName.CODE) != 0) return false;
			var code = codeXml.GetAttributeValueInXmlNode(XMLNodeName.CODE);
			if (SpecialNodes != null && SpecialNodes.Any(node => string.Compare(node, code) == 0)) return true;
			if (code.StartsWith(parentNodeCode + EctdConstant.PERIOD)) return true;

			return false;
		}

		/// <summary>
		/// Get all xml node belong to module
		/// </summary>
		/// Decide if the xml node belong to module xml node
		/// <param name="codeXml"></param>
		/// <param name="module"></param>
		/// <returns></returns>
		protected virtual bool IsNodeBelongToModule(XElement codeXml, string module)
		{
			var xmlName = codeXml.GetXmlNodeName();
			if (string.Compare(xmlName, XMLNodeName.CODE) != 0) return false;
			var code = codeXml.GetAttributeValueInXmlNode(XMLNodeName.CODE);
			var codeSystem = codeXml.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
			// Get the form section code from the name, if the code system is MISSING_FORM_SECTION_NAME
			code = GetFormalSectionCode(code, codeSystem);
			var codeParts = code.Split(EctdConstant.PERIOD_CHAR);
			if (SpecialNodes != null && SpecialNodes.Any(node => string.Compare(node, code) == 0) && module == "1")
				return true;

			//For dossier whose module already changed from 11 to list
			//_Module_1
			if (codeParts.Length == 0 || codeParts[0].Length <= 1) return false;
			if (module == GetModuleFromXPaths(codeParts))
				return true;
			return false;
		}

		/// <summary>
		/// Decide if the xml node belong to the modules in process
		/// </summary>
		/// <param name="xmlNode"></param>
		/// <returns></returns>
		protected virtual bool IsNodeBelongToCurrentModule(XElement xmlNode)
		{
			var xmlName = xmlNode.GetXmlNodeName();
			if (xmlName == XMLNodeName.PRIORITYNUMBER)
			{
				//Add for test case  ectd3.2\EU\0006-\0000-\m1\eu\priority_number_r.xml
				//if the priorityNumber with updateMode="R" we still need to display
				//Otherwise will cause the sorting issue, due to the PriorityNumber is same as the first leaf
				string updateMode = xmlNode.GetAttributeValueInXmlNode("updateMode");
				// A priorityNumber element is kept only when it carries updateMode. This keeps a
				// priority change visible and sorted correctly.
				return !string.IsNullOrEmpty(updateMode);
			}
			if (xmlName != XMLNodeName.CONTEXTOFUSE) return false;

			var codeXml = GetXmlSingleNode(xmlNode, XMLNodeName.CODE);
			if (codeXml == null) return false;
			xmlName = codeXml.GetXmlNodeName();
			if (string.Compare(xmlName, XMLNodeName.CODE) != 0) return false;
			var code = codeXml.GetAttributeValueInXmlNode(XMLNodeName.CODE);

			var codeSystem = codeXml.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
			// Get the form section code from the name, if the code system is MISSING_FORM_SECTION_NAME
			code = GetFormalSectionCode(code, codeSystem);
			var codeParts = code.Split(EctdConstant.PERIOD_CHAR);
			if (SpecialNodes != null && SpecialNodes.Any(node => string.Compare(node, code) == 0) && _processModule.Contains("1"))
				return true;
			if (codeParts.Length == 0 || codeParts[0].Length <= 1) return false;
			var module = GetModuleFromXPaths(codeParts);
			return _processModule.Contains(module);
		}

		protected bool IsModuleProcessSearchContent(XElement codeXml)
		{
			//<code code="_102763_" codeSystem="2.16.840.1.113883.3.989.2.1.1.19" />

			var xmlName = codeXml.GetXmlNodeName();
			if (string.Compare(xmlName, XMLNodeName.CODE) != 0) return false;
			var code = codeXml.GetAttributeValueInXmlNode(XMLNodeName.CODE);

			var codeSystem = codeXml.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
			// Get the form section code from the name, if the code system is MISSING_FORM_SECTION_NAME
			code = GetFormalSectionCode(code, codeSystem);
			var codeParts = code.Split(EctdConstant.PERIOD_CHAR);

			var module = GetModuleFromXPaths(codeParts);
			if (Modules.Contains(module))
				return true;
			return false;
		}

		/// <summary>
		/// <code code="_104753_/_Module_3/_3.2/" codeSystem="2.16.840.1.113883.3.989.2.1.1.19"/> and expandnode = _104753_/_Module_3/_3.2/_3.2.P, consider cthe code node "_104753_/_Module_3/_3.2/_3.2.P"
		/// </summary>
		/// <param name="expandNode"></param>
		/// <param name="contextOfUse"></param>
		/// <returns></returns>
		protected virtual string GetSubNextNode(string expandNode, XElement contextOfUse)
		{
			var code = GetXmlSingleNode(contextOfUse, XMLNodeName.CODE);
			if (code == null)
				return "";
			var codeValue = code.GetAttributeValueInXmlNode(XMLNodeName.CODE);
			var codeSystem = code.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
			// Get the form section code from the name, if the code system is MISSING_FORM_SECTION_NAME
			codeValue = GetFormalSectionCode(codeValue, codeSystem);
			if (SpecialNodes != null && SpecialNodes.Any(node => string.Compare(node, codeValue) == 0))
				return codeValue;
			string templateNodeId, templateIndicationNodeId;
			GetEctd4TemplateNodeId(expandNode, out templateNodeId, out templateIndicationNodeId);
			var expandNodes = templateNodeId.Split(EctdConstant.PERIOD_CHAR);
			var codeSections = codeValue.Split(EctdConstant.PERIOD_CHAR);
			// Cuts the code down to one segment deeper than the expanded node. Example: template
			// id "a.b" and code "a.b.c.d" give "a.b.c". If the code has fewer segments than that,
			// string.Join throws.
			return string.Join(EctdConstant.PERIOD, codeSections, 0, expandNodes.Length + 1);
		}

		protected virtual string GetFormalSectionCode(string code, string codeSystem)
		{
			return code;
		}
		/// <summary>
		/// get max level
		/// XMLNode <code code="_104753_" codeSystem="2.16.840.1.113883.3.989.2.1.1.19"><originalText/></code> 
		/// </summary>
		/// <param name="submission"></param>
		/// <param name="xmlDocument"></param>
		protected virtual void ProcessFirstLevel(Submission submission, XDocument xmlDocument)
		{
			if (xmlDocument != null)
			{
				var processModules = new Dictionary<string, bool>();

				var root = xmlDocument.Root;

				foreach (var module in Modules)
				{
					processModules.Add(module, false);
				}

				#region Process GetAll

				if (root != null)
				{
					var submissionUnit = root.Descendants()
					.FirstOrDefault(u => String.Compare(u.GetXmlNodeName(), XMLNodeName.SUBMISSIONUNIT) == 0);
					if (submissionUnit == null) return;
					var components = GetXmlNodes(submissionUnit, XMLNodeName.COMPONENT);

					foreach (var module in Modules)
					{
						var contextOfUse = components.Elements().FirstOrDefault(com => String.Compare(com.GetXmlNodeName(), XMLNodeName.CONTEXTOFUSE) == 0
							&& com.Elements().Any(c => IsNodeBelongToModule(c, module)));
						if (contextOfUse == null) continue;

						var code = GetXmlSingleNode(contextOfUse, XMLNodeName.CODE);
						string codeSystem = code.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
						// Get the form section code from the name, if the code system is MISSING_FORM_SECTION_NAME
						var codeValue = code.GetAttributeValueInXmlNode(XMLNodeName.CODE);
						codeValue = GetFormalSectionCode(codeValue, codeSystem);
						var codeValues = codeValue.Split(EctdConstant.PERIOD_CHAR);
						var nodeKey = codeValues[0];

						//nodeKey should = m(module).m(module).[SpecialNodes].value
						if (SpecialNodes != null && SpecialNodes.Any(node => string.Compare(node, nodeKey) == 0))
						{
							// Special nodes are keyed by the module code. An empty module code
							// keeps the raw first segment.
							nodeKey = GetModuleCode(module);
							if (nodeKey == string.Empty)
							{
								//if META or VIEW, keep format m1.0--META
								nodeKey = codeValues[0];
							}
						}
						var description = TemplateNodeIdMapping.GetTemplateDescription(codeSystem, nodeKey, _languageCode);
						var descriptions = TemplateNodeIdMapping.GetTemplateDescriptionList(codeSystem, nodeKey, _languageCode, false);
						// A template that echoes the key back has no title for it, so "m" plus the
						// module is shown instead.
						if (description == nodeKey)
						{
							description = "m" + module;
						}
						foreach (var p in descriptions)
						{
							if (p.Description == nodeKey)
							{
								p.Description = "m" + module;
							}
						}

						var contentNode = new Ectd4NodeContent
						{
							Name = nodeKey,
							TreeParentFullPath = nodeKey,
							Title = description,
							DescriptionTitle = descriptions,
							Module = "M" + module,
							CodeSystem = codeSystem,
							NodeType = NodeType.MODULECODE.ToString(),
							Submission = submission
						};

						if (!submission.AllNodeContent.ContainsKey(nodeKey))
						{
							AddTreeTitle(submission, nodeKey, codeSystem, descriptions);
							submission.AllNodeContent.Add(nodeKey, new List<IContent> { contentNode });
						}
					}

					ProcessLeafEmptyCOU(submission, submissionUnit, components);
				}

				#endregion Process GetAll
			}
		}

		protected virtual void ProcessLeafEmptyCOU(Submission submission, XElement submissionUnit, IEnumerable<XElement> components)
		{
			// Node without context of use

			XElement componentOf1 = submissionUnit.Elements().FirstOrDefault(s => String.Compare(s.GetXmlNodeName(), XMLNodeName.COMPONENTOF1) == 0 &&
	s.Elements().Any(seq => seq.GetXmlNodeName() == XMLNodeName.SEQUENCENUMBER && seq.Attribute(XMLAttributeName.VALUE)?.Value == submission.SequenceNumber));
			List<String> documentIdRefs = new List<string>();
			foreach (XElement com in components.Elements().Where(e => String.Compare(e.GetXmlNodeName(), XMLNodeName.CONTEXTOFUSE) == 0))
			{
				var code = com.Elements().FirstOrDefault(c => String.Compare(c.GetXmlNodeName(), XMLNodeName.CODE) == 0);
				var status = com.Elements().FirstOrDefault(c => String.Compare(c.GetXmlNodeName(), XMLNodeName.STATUSCODE) == 0);
				// A context of use with no code but a suspended status is placed under the
				// EmptyCOU node. Once that node exists, a leaf whose id is already present is not
				// added again.
				if (code == null && status != null && status.GetAttributeValueInXmlNode(XMLNodeName.CODE) == "suspended")
				{
					// Missing code use cou id as cou code
					if (!submission.AllNodeContent.ContainsKey(EmptyCOU))
						ProcessLeafNode(com, componentOf1, submission, "", "", null, EmptyCOU);
					else
					{
						var comId = com.Elements().FirstOrDefault(c => String.Compare(c.GetXmlNodeName(), XMLNodeName.ID) == 0).GetAttributeValueInXmlNode(XMLAttributeName.ROOT);
						var leaf = submission.AllNodeContent.GetLeafContent(comId, "");
						// Some document has old submission id as cou code
						if (leaf == null)
							ProcessLeafNode(com, componentOf1, submission, "", "", null, EmptyCOU);
					}
				}
				var derivedFrom = GetXmlSingleNode(com, XMLNodeName.DERIVEDFROM);
				var refDocumentId = GetDocumentReference(derivedFrom);
				if (!string.IsNullOrEmpty(refDocumentId))
					documentIdRefs.Add(refDocumentId);
			}

			// Rule_Id_ectd_3.2_EU_XML.0251_Rule_9
			// if there is a leaf with updateMode = 'R' (replace text) and the id is not referenced by any eCTD Sequence
			// the id is not refenrenced by any eCTD: create a new node for this leaf
			// Check title node with updateMode="R"
			IEnumerable<XElement> documents = componentOf1
					.Descendants().Where(d => String.Compare(d.Name.LocalName, XMLNodeName.DOCUMENT) == 0);
			foreach (var document in documents)
			{
				var Id = document.Elements().FirstOrDefault(c => String.Compare(c.GetXmlNodeName(), XMLNodeName.ID) == 0);
				var documentReferenceId = Id.GetAttributeValueInXmlNode(XMLAttributeName.ROOT);
				if (string.IsNullOrEmpty(documentReferenceId)) continue;
				if (documentIdRefs.Any(e => e.Equals(documentReferenceId)))
				{
					continue;
				}
				var titleNode = document.Elements().FirstOrDefault(c => String.Compare(c.GetXmlNodeName(), XMLNodeName.TITLE) == 0);
				var updateMode = titleNode.GetAttributeValueInXmlNode(EctdConstant.UPDATEMODE);
				// Only documents that no context of use references and whose title has
				// updateMode="R" are added under EmptyCOU.
				if (string.IsNullOrEmpty(updateMode) || !updateMode.Equals("R"))
				{
					continue;
				}
				if (!submission.AllNodeContent.ContainsKey(EmptyCOU))
					ProcessLeafNode(document, componentOf1, submission, "", "", null, EmptyCOU);
				else
				{
					var leaf = submission.AllNodeContent.GetLeafContent(documentReferenceId, "");
					// Some document has old submission id as cou code
					if (leaf == null)
						ProcessLeafNode(document, componentOf1, submission, "", "", null, EmptyCOU);
				}
			}
		}

		//list of keyword code --> check expand node --> based on that module --> add to submission
		// Step1: read code system/keyworddefinition/ Code/value/item displayName
		// Step2: check if node has COU display node and COU only has one --> Parse it
		// Step3: else can't parse !
		// below call happen when click on 'leaf-like' folder such as ich_keyword_type_01_11 
		// add new 'metadataNode' into the beginning of the submission node
		// add leafs into the referenced node from the above 'metadataNode'

		protected virtual Dictionary<string, List<DescriptionTitle>> BuildKeyWordCodes(XElement contextOfUse, XElement componentOf1,
			out List<Ectd4ReferenceObject> refObjList)
		{
			var result = new Dictionary<string, List<DescriptionTitle>>();

			IEnumerable<XElement> referencedings = GetXmlNodes(contextOfUse, XMLNodeName.REFERENCEDBY);
			refObjList = new List<Ectd4ReferenceObject>();
			List<DescriptionTitle> descriptionTitles = new List<DescriptionTitle>();
			foreach (XElement referencedBy in referencedings)
			{
				var kWCode = GetXmlSingleNode(GetXmlSingleNode(referencedBy, XMLNodeName.KEYWORD), XMLNodeName.CODE);
				if (kWCode == null)
					continue;
				var code = kWCode.GetAttributeValueInXmlNode(XMLNodeName.CODE);
				var codeSys = kWCode.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);

				if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(codeSys))
				{
					continue;
				}
				List<DescriptionTitle> descriptionList = TemplateNodeIdMapping.GetTemplateDescriptionList(codeSys, code, EctdConstant.LC_ENGLISH, true);
				var currentRefObj = new Ectd4ReferenceObject();

				// When the template has no real description, the node is the text echoed back as
				// its own code. In that case the keyword is looked up in the application's keyword
				// definitions in the XML.
				if (descriptionList == null || (descriptionList.Count == 1 && descriptionList.FirstOrDefault().Description == code))
				{
					currentRefObj = ProcessReferenceByNode(componentOf1, code, codeSys);
					// ProcessReferenceByNode always leaves at least one display name, so
					// FirstOrDefault gives a value here.
					currentRefObj.Order = currentRefObj.DisplayNames.FirstOrDefault().Order;
					refObjList.Add(currentRefObj);
					descriptionTitles = currentRefObj.DisplayNames;
				}
				else
				{
					currentRefObj = new Ectd4ReferenceObject();
					currentRefObj.Code = code;
					currentRefObj.KeyReference = code;
					currentRefObj.CodeSystem = codeSys;
					currentRefObj.Order = descriptionList.FirstOrDefault().Order;
					currentRefObj.DisplayNames = new List<DescriptionTitle>();
					currentRefObj.DisplayNames.AddRange(descriptionList);
					refObjList.Add(currentRefObj);
					descriptionTitles = descriptionList;
				}
				// The first occurrence of a keyword code wins for the metadata list.
				if (!result.Keys.Contains(code)) result.Add(code, descriptionTitles);
			}
			return result;
		}

		/// <summary>
		/// Display all keyword codes (on XML file) to metadata node of m1.0 like the below:
		/// Ectd4ReferenceObject RefObj = new Ectd4ReferenceObject
		/// Code = code
		/// DisplayNames = DescriptionTitle
		///				Value = displayName.value
		/// </summary>
		/// <param name="componentOf1"></param>
		/// <param name="submission"></param>
		/// <returns></returns>
		protected virtual List<Ectd4ReferenceObject> ReadAllKeyWordCodes(XElement componentOf1, Submission submission)
		{
			IEnumerable<XElement> referencedings = GetDescendantsElements(componentOf1, XMLNodeName.REFERENCEDBY);
			List<Ectd4ReferenceObject> refObjList = new List<Ectd4ReferenceObject>();
			foreach (XElement referencedBy in referencedings)
			{
				var code = GetXmlSingleNode(GetXmlSingleNode(referencedBy, XMLNodeName.KEYWORDDEFINITION), XMLNodeName.CODE);
				if (code == null)
					continue;
				var currentCode = code.GetAttributeValueInXmlNode(XMLNodeName.CODE);
				var currentCodeSystem = code.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);

				if (string.IsNullOrEmpty(currentCode) || string.IsNullOrEmpty(currentCodeSystem))
				{
					continue;
				}
				var description = TemplateNodeIdMapping.GetTemplateDescription(currentCodeSystem, currentCode, EctdConstant.LC_ENGLISH, true);
				List<DescriptionTitle> descriptionList = new List<DescriptionTitle>();
				var refObj = new Ectd4ReferenceObject();
				XElement item = GetXmlSingleNode(referencedBy, "keywordDefinition/value/item");
				if (item == null) continue;
				var displayNameXml = GetXmlSingleNode(item, XMLNodeName.DISPLAYNAME);
				var keywordDefinitionCode = item.GetAttributeValueInXmlNode(XMLNodeName.CODE);
				var keywordDefinitionCodeSystem = item.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
				var displayNameValue = METADATA_NULL_VALUE;

				DescriptionTitle title = new DescriptionTitle();
				//If the item code have @updateMode="R", adding it to  update title node
				if (displayNameXml != null && displayNameXml.Attributes().Any(a => String.Compare(a.Name.LocalName, XMLAttributeName.VALUE) == 0))
				{
					displayNameValue = displayNameXml.GetAttributeValueInXmlNode(XMLNodeName.VALUE);
					title = new DescriptionTitle
					{
						Code = EctdConstant.LC_ENGLISH,
						KeywordDefinitionCode = keywordDefinitionCode,
						KeywordDefinitionCodeSystem = keywordDefinitionCodeSystem,
						Order = (int)TemplateNodeIdMapping.GetSortOrderFromCode(currentCodeSystem, currentCode),
						Description = description + EctdConstant.COLON + EctdConstant.WHITESPACE + displayNameValue,
						Value = displayNameValue
					};

					if ((displayNameXml.Attributes().Any(a => String.Compare(a.Name.LocalName, EctdConstant.UPDATEMODE) == 0)))
					{
						var updateMode = displayNameXml.GetAttributeValueInXmlNode(EctdConstant.UPDATEMODE);
						if (!string.IsNullOrEmpty(updateMode) && updateMode.Equals("R"))
						{
							refObj.IsUpdatedTitle = true;
							refObj.SequenceTitleUpdated = submission.SequenceNumber;
						}
					}
				}
				//Parse value/item node to Ectd4ReferenceObject node
				else
				{
					title = new DescriptionTitle
					{
						Code = EctdConstant.LC_ENGLISH,
						KeywordDefinitionCode = keywordDefinitionCode,
						KeywordDefinitionCodeSystem = keywordDefinitionCodeSystem,
						Order = (int)TemplateNodeIdMapping.GetSortOrderFromCode(currentCodeSystem, currentCode),
						Description = description + EctdConstant.COLON + EctdConstant.WHITESPACE + displayNameValue,
						Value = displayNameValue
					};
				}

				descriptionList.Add(title);

				refObj.Code = currentCode;
				refObj.KeyReference = currentCode;
				refObj.CodeSystem = currentCodeSystem;
				refObj.DisplayNames = new List<DescriptionTitle>();
				refObj.DisplayNames.AddRange(descriptionList);
				refObjList.Add(refObj);
			}
			return refObjList;
		}

		protected IEnumerable<XElement> GetDescendantsElements(XElement xmlNode, string name)
		{
			var ns = xmlNode.Name.Namespace;
			if (!string.IsNullOrEmpty(ns.NamespaceName))
			{
				var result = xmlNode.Descendants(ns + name);
				if (result == null || result.Count() == 0)
				{
					return xmlNode.Descendants(name);
				}
				return xmlNode.Descendants(ns + name);
			}
			return xmlNode.Descendants(name);
		}

		protected virtual Ectd4Leaf AddCurrentLevelNodesToSubmission(Submission submission, XElement componentOf1, XElement contextOfUse, XElement code, string codeValue, string expandNode, string codeSystem)
		{
			var codeSections = codeValue.Split(EctdConstant.PERIOD_CHAR);
			var module = GetModuleFromXPaths(codeSections);
			if (!Modules.Contains(module)) return null;
			var leafXPath = codeValue;
			List<Ectd4ReferenceObject> refs = new List<Ectd4ReferenceObject>();

			var keyWordDescriptionTitles = BuildKeyWordCodes(contextOfUse, componentOf1, out refs);

			var metadataNode = new Ectd4NodeContent();

			if (keyWordDescriptionTitles.Count > 0)
			{
				//Update title code for updated keyword
				if (refs.Any(e => e.DisplayNames != null && e.DisplayNames.Count > 0 && e.DisplayNames.Any(a => a.Description == e.Code)))
				{
					UpdateReferenceMetadataNodeDescriptionTitle(refs, submission);
				}

				UpdateReferenceMetadataNodeDescriptionUpdatedTitle(refs, submission);

				var descriptionTitles = refs.Where(r => r.KeyReference != ICH_Keyword_Type_11).Select(w => w.DisplayNames).ToList();
				List<DescriptionTitle> finalDescription = BuildMetadataNodeDescriptionTitle(descriptionTitles.OrderBy(x => x.FirstOrDefault().Order).ToList());
				// Same ordinal idea as the metadata key. References are ordered by Code and joined
				// with "--", and ich_keyword_type_11 is left out because it becomes its own
				// group-title level. Example: base "_Module_2._2.3" plus two keywords gives
				// "_Module_2._2.3.<a>:<va>--<b>:<vb>". The trailing period trim covers the case
				// where no keywords remain.
				leafXPath += EctdConstant.PERIOD + string.Join("--", refs.Where(r => r.KeyReference != ICH_Keyword_Type_11).OrderBy(x => x.Code).Select(w => BuildLeafXPath(w, ConvertKeywordCode(w.Code))).ToList());
				leafXPath = leafXPath.TrimEnd(EctdConstant.PERIOD_CHAR);
				var updatedDescriptionTitle = new List<DescriptionTitle>();

				var updatedDescriptionTitles = refs.Where(r => r.KeyReference != ICH_Keyword_Type_11 && r.UpdatedDisplayNames != null && r.UpdatedDisplayNames.Count > 0).Select(w => w.UpdatedDisplayNames).ToList();
				if (updatedDescriptionTitles != null && updatedDescriptionTitles.Count > 0)
					updatedDescriptionTitle = BuildMetadataNodeDescriptionTitle(updatedDescriptionTitles.OrderBy(x => x.FirstOrDefault().Order).ToList());

				metadataNode = new Ectd4NodeContent
				{
					TreeParentFullPath = leafXPath.Clone().ToString(),
					Title = refs.Any(e => e.IsUpdatedTitle) && updatedDescriptionTitle != null && updatedDescriptionTitle.Count() > 0 ? updatedDescriptionTitle.FirstOrDefault()?.Description : finalDescription.FirstOrDefault()?.Description,
					Module = "M" + module,
					Name = leafXPath.Clone().ToString(),
					MetadataList = keyWordDescriptionTitles.Keys.OrderBy(k => k).ToList(),
					ReferenceObjects = refs,
					NodeType = NodeType.METADATANODE.ToString(),
					DescriptionTitle = finalDescription,
					Submission = submission,
					UpdatedDescriptionTitle = updatedDescriptionTitle,
				};

				AddMetaDataNode(metadataNode, submission, ref leafXPath, codeValue, codeSystem, metadataNode.Title);

				return ProcessLeafNode(contextOfUse, componentOf1, submission, "M" + module, codeValue, metadataNode, leafXPath, refs);

			}
			//this is a null folder a keyword like activity etc
			//in this case do a process the normal way
			else
			{
				return ProcessLeafNode(contextOfUse, componentOf1, submission, "M" + module, codeValue, null, leafXPath, refs);
			}
		}

		protected virtual string BuildLeafXPath(Ectd4ReferenceObject refObj, string leafXPath, string keywordCode = "")
		{
			//$COU_DisplayFormat = DisplayNames[*].Value,
			try
			{
				if (!string.IsNullOrEmpty(keywordCode))
					leafXPath = leafXPath + EctdConstant.PERIOD + ConvertKeywordCode(keywordCode);
				if (refObj.DisplayNames == null || refObj.DisplayNames.Count == 0)
				{
					leafXPath += EctdConstant.COLON + METADATA_NULL_VALUE;
				}
				else
				{
					var descriptionTitle = refObj.DisplayNames.FirstOrDefault(x => x.Code == EctdConstant.LC_ENGLISH);
					// Periods in the value are turned into underscores, so the value cannot add
					// path levels. If no English title exists, the exception is swallowed and the
					// path stays as it is.
					leafXPath += EctdConstant.COLON + ConvertKeywordCode(descriptionTitle.Value);
				}
			}
			catch
			{
				leafXPath = leafXPath;
			}
			return leafXPath;
		}

		private void UpdateReferenceMetadataNodeDescriptionTitle(List<Ectd4ReferenceObject> codeReferences, Submission submission)
		{
			var ectd4Application = submission.Dossier as Ectd4Application;
			if (ectd4Application == null) return;
			if (ectd4Application.KeyReferences == null) return;
			var currentCodeReferences = codeReferences;
			foreach (var codeReference in currentCodeReferences)
			{
				foreach (var descriptionTitle in codeReference.DisplayNames)
				{
					if (codeReference.Code != descriptionTitle.Description)
					{
						continue;
					}
					foreach (var item in ectd4Application.KeyReferences.Keys)
					{
						if (item == submission.SequenceNumber)
						{
							continue;
						}
						var listItem = ectd4Application.KeyReferences[item];
						var referenceObject = listItem.FirstOrDefault(e => e.DisplayNames.FirstOrDefault()?.KeywordDefinitionCode == descriptionTitle.Description && e.DisplayNames.FirstOrDefault()?.KeywordDefinitionCodeSystem == descriptionTitle.KeywordDefinitionCodeSystem);
						if (referenceObject != null)
						{
							codeReference.KeyReference = referenceObject.KeyReference;
							codeReference.DisplayNames = referenceObject.DisplayNames;
							UpdateOrderReferenceObjects(codeReference);
							// A match that holds only "[NULL]" is still copied, but the search
							// goes on to other sequences. A later match with a real value can then
							// overwrite it. The first match with a real value ends the search.
							if (referenceObject.DisplayNames.Any(e => e.Value == METADATA_NULL_VALUE))
							{
								continue;
							}
							break;
						}
					}

				}
			}
		}

		private void UpdateReferenceMetadataNodeDescriptionUpdatedTitle(List<Ectd4ReferenceObject> codeReferences, Submission submission)
		{
			var ectd4Application = submission.Dossier as Ectd4Application;
			if (ectd4Application == null) return;
			if (ectd4Application.KeyReferences == null) return;
			var currentCodeReferences = codeReferences;
			var refObjs = new List<Ectd4ReferenceObject>();
			foreach (var item in ectd4Application.KeyReferences.Keys)
			{
				var listItem = ectd4Application.KeyReferences[item];
				refObjs.AddRange(listItem);
			}
			foreach (var refObj in currentCodeReferences)
			{
				refObj.UpdatedDisplayNames = refObj.DisplayNames;
				// Prefers an updated title recorded in this very sequence. If there is none, it
				// falls back to the most recent updated title from any sequence. LastOrDefault
				// picks the one added last to refObjs, which follows the order of the
				// KeyReferences keys.
				var updatedReferenceObject = refObjs.LastOrDefault(e => e.IsUpdatedTitle && e.SequenceTitleUpdated == submission.SequenceNumber && e.KeyReference == refObj.KeyReference && e.DisplayNames.Any(a => a.KeywordDefinitionCode == refObj.Code));
				if (updatedReferenceObject == null)
				{
					updatedReferenceObject = refObjs.LastOrDefault(e => e.IsUpdatedTitle && e.KeyReference == refObj.KeyReference && e.DisplayNames.Any(a => a.KeywordDefinitionCode == refObj.Code));
					if (updatedReferenceObject == null)
					{
						continue;
					}
				}
				if (updatedReferenceObject.DisplayNames == null || updatedReferenceObject.DisplayNames.Count == 0)
				{
					continue;
				}
				refObj.UpdatedDisplayNames = updatedReferenceObject.DisplayNames;
				refObj.SequenceTitleUpdated = updatedReferenceObject.SequenceTitleUpdated;
				// A title counts as updated only for the sequence that carried updateMode="R".
				// Other sequences keep the fallback display names and skip the lookup of older
				// values below.
				refObj.IsUpdatedTitle = updatedReferenceObject.SequenceTitleUpdated == submission.SequenceNumber;
				if (!refObj.IsUpdatedTitle)
				{
					continue;
				}
				foreach (var sequenceItem in ectd4Application.KeyReferences.Keys)
				{
					// Walks the sequences older than the current one, in the dictionary's
					// enumeration order, and stops at the first key that is equal or newer. The
					// title value is taken from the first older sequence that has a real value,
					// meaning one that is not empty and not "[NULL]". Keys must parse as long, or
					// long.Parse throws.
					if (long.Parse(sequenceItem) == long.Parse(submission.SequenceNumber) || long.Parse(sequenceItem) > long.Parse(submission.SequenceNumber))
					{
						break;
					}
					var listSequenceUpdatedRef = ectd4Application.KeyReferences[sequenceItem];
					var fromSequenceUpdatedRef = listSequenceUpdatedRef.FirstOrDefault(e => e.KeyReference == refObj.KeyReference && e.DisplayNames.Any(a => a.KeywordDefinitionCode == refObj.Code));
					var sequenceDisplayNames = fromSequenceUpdatedRef?.DisplayNames;
					if (sequenceDisplayNames == null) continue;
					if (fromSequenceUpdatedRef.DisplayNames.Any(e => string.IsNullOrEmpty(e.Value)) || fromSequenceUpdatedRef.DisplayNames.Any(e => e.Value == METADATA_NULL_VALUE))
					{
						continue;
					}
					refObj.DisplayNames = sequenceDisplayNames;
					break;
				}
			}
		}

		/// <summary>
		/// display summary COU node like this
		/// example 
		/// title --> Qualtiy overall summary P4 COU / P5 product 1
		/// node --> _Module_2._2.3_type--57428057_label--P.4._product--1
		/// </summary>
		/// <param name="metadataNode"></param>
		/// <param name="submission"></param>
		/// <param name="leafXPath"></param>
		/// <param name="codeValue"></param>
		/// <param name="codeSystem"></param>
		/// <param name="description"></param>
		protected virtual void AddMetaDataNode(Ectd4NodeContent metadataNode, Submission submission, ref string leafXPath,
			string codeValue, string codeSystem, string description)
		{
			// Step 1.1: check if the COU has the ich_keyword_type_11 type
			// Step 1.2: if it's ich_keyword_type_11 type, add the $main_title node to COU TreeView
			// Step 1.3: if it's ich_keyword_type_11 then update metdanode ReferenceObjects
			if (metadataNode.ReferenceObjects.Any(w => w.KeyReference == ICH_Keyword_Type_11))
			{
				AddGroupTitleNode(metadataNode, submission, ref leafXPath, codeValue, codeSystem, description);
			}

			else
			{
				var descriptionTitle = new DescriptionTitle() { Code = EctdConstant.LC_ENGLISH, Description = description, UpdatedDescription = description };
				if (metadataNode.UpdatedDescriptionTitle.Any())
				{
					var updateTitleDescription = metadataNode.UpdatedDescriptionTitle.FirstOrDefault(e => e.Code == EctdConstant.LC_ENGLISH)?.Description;
					descriptionTitle.UpdatedDescription = updateTitleDescription;
				}
				AddTreeTitle(submission, leafXPath, codeSystem, new List<DescriptionTitle> { descriptionTitle });
				if (!submission.AllNodeContent.ContainsKey(leafXPath))
					submission.AllNodeContent.Add(leafXPath, new List<IContent> { metadataNode });
				else
				{
					var existItem = submission.AllNodeContent[leafXPath].FirstOrDefault(n => n is Ectd4NodeContent);
					if (existItem != null)
					{
						// SortOrder strings are compared ordinally, and the smaller value is kept
						// on the node already stored under this path.
						if (string.IsNullOrEmpty(existItem.SortOrder) || string.Compare(metadataNode.SortOrder, existItem.SortOrder) < 0)
						{
							existItem.SortOrder = metadataNode.SortOrder;
						}
					}
				}
			}
		}

		//if this is a folder under another keyword "group title" this needs to be added as a "title" with value and part after ':' is the actual code

		protected virtual void AddGroupTitleNode(Ectd4NodeContent metadataNode,
			Submission submission, ref string leafXPath, string codeValue, string codeSystem, string description)
		{
			var refObj = metadataNode.ReferenceObjects.FirstOrDefault(obj => obj.KeyReference == ICH_Keyword_Type_11);
			// add in case the group title has a sibling
			if (metadataNode.MetadataList.Count > 1)
			{
				var parentMetaDataNode = new Ectd4NodeContent
				{
					TreeParentFullPath = metadataNode.TreeParentFullPath,
					Title = metadataNode.Title,
					Module = metadataNode.Module,
					Name = metadataNode.Name,
					MetadataList = metadataNode.MetadataList.Where(x => x != refObj.Code).ToList(),
					ReferenceObjects = metadataNode.ReferenceObjects.Where(obj => !(obj == refObj)).ToList(),
					NodeType = NodeType.GENERALMETANODE.ToString(),
					DescriptionTitle = metadataNode.DescriptionTitle,
					Submission = submission,
					UpdatedDescriptionTitle = metadataNode.UpdatedDescriptionTitle,
				};

				// need to remove the meta data display name from the title
				var existingTitle = refObj.DisplayNames.FirstOrDefault().Description;
				var findString = ":";
				int found = existingTitle.IndexOf(findString);
				if (found > 0)
				{
					// try to gray it out first
					existingTitle = "<font color='gray'>" + existingTitle.Substring(0, found) + "</font>" + existingTitle.Substring(found);
				}

				foreach (var displayTitle in parentMetaDataNode.DescriptionTitle)
				{
					// Strips the group-title text out of the sibling metadata titles. The gray
					// markup must match the form built in BuildMetadataNodeDescriptionTitle for
					// Replace to find it.
					displayTitle.Description = displayTitle.Description.Replace(existingTitle, "").Trim(',', ' ');
				}
				// reset the last element
				var fullPath = string.Join("--", Regex.Split(leafXPath, "--").Where(x => !string.Equals(x, refObj.Code)));
				parentMetaDataNode.Title = parentMetaDataNode.DescriptionTitle.FirstOrDefault().Description;

				parentMetaDataNode.Name = fullPath;
				parentMetaDataNode.TreeParentFullPath = parentMetaDataNode.Name;

				// Add update description title for parent metadata node
				var parentMetaDataNodeDescription = new DescriptionTitle { Code = EctdConstant.LC_ENGLISH, Description = description };
				if (metadataNode.UpdatedDescriptionTitle.Any())
				{
					var updateTitleDescription = metadataNode.UpdatedDescriptionTitle.FirstOrDefault(e => e.Code == EctdConstant.LC_ENGLISH)?.Description;
					parentMetaDataNodeDescription.UpdatedDescription = updateTitleDescription;
					//Add for testcase /type=modified-xhtml e2b/us/NDA020702/0000/m1/us/NDA020702_N_000_yy_20130510_dataelements_e2b.xml
					if (refObj.IsUpdatedTitle && refObj.SequenceTitleUpdated == submission.SequenceNumber)
						parentMetaDataNodeDescription.Description = updateTitleDescription;
				}
				AddTreeTitle(submission, fullPath, codeSystem, new List<DescriptionTitle> { parentMetaDataNodeDescription });
				if (!submission.AllNodeContent.ContainsKey(leafXPath))
					submission.AllNodeContent.Add(leafXPath, new List<IContent> { metadataNode });

				var leafXPathClone = BuildLeafXPath(refObj, fullPath, refObj.Code);

				//Just for split code and value. Example: ich_keyword_type_101:57428057 => new code: 57428057, new description: ~2.3.~_label--P.4._product--1
				var descriptionTitles = refObj.DisplayNames.Select(x => new DescriptionTitle
				{
					Code = x.Code,
					Description = string.IsNullOrEmpty(x.Description) || x.Description.IndexOf(':') < 0 ? x.Description : x.Description.Substring(x.Description.IndexOf(':') + 1),
					UpdatedDescription = string.IsNullOrEmpty(x.Description) || x.Description.IndexOf(':') < 0 ? x.Description : x.Description.Substring(x.Description.IndexOf(':') + 1)
				}).ToList();
				var description1 = refObj.IsUpdatedTitle && refObj.SequenceTitleUpdated == submission.SequenceNumber && refObj.UpdatedDisplayNames != null && refObj.UpdatedDisplayNames.Count > 0
				? refObj.UpdatedDisplayNames.FirstOrDefault()?.Description
				: descriptionTitles.FirstOrDefault().Description?.Trim();
				var description11 = description1;
				var couNode = new Ectd4NodeContent
				{
					TreeParentFullPath = leafXPathClone,
					Title = description11,
					Module = metadataNode.Module,
					Name = leafXPathClone,
					MetadataList = metadataNode.MetadataList,
					ReferenceObjects = metadataNode.ReferenceObjects,
					NodeType = NodeType.COUNODE.ToString(),
					DescriptionTitle = descriptionTitles,
					Submission = submission,
					UpdatedDescriptionTitle = refObj.UpdatedDisplayNames
				};
				if (refObj.UpdatedDisplayNames != null && refObj.UpdatedDisplayNames.Count > 0)
				{
					var updatedDescriptionTitles = refObj.UpdatedDisplayNames.Select(x => new DescriptionTitle
					{
						Code = x.Code,
						//Just for split code and value. Example: ich_keyword_type_101:57428057 => new code: 57428057
						Description = string.IsNullOrEmpty(x.Description) || x.Description.IndexOf(':') < 0 ? x.Description : x.Description.Substring(x.Description.IndexOf(':') + 1),
					}).ToList();
					couNode.UpdatedDescriptionTitle = updatedDescriptionTitles;
					if (refObj.IsUpdatedTitle && refObj.SequenceTitleUpdated == submission.SequenceNumber && couNode.UpdatedDescriptionTitle.Any())
					{
						var updateTitleDescription = couNode.UpdatedDescriptionTitle.FirstOrDefault(e => e.Code == EctdConstant.LC_ENGLISH)?.Description;
						var displayDescriptionTitle = couNode.DescriptionTitle.FirstOrDefault();
						if (displayDescriptionTitle != null)
						{
							displayDescriptionTitle.UpdatedDescription = updateTitleDescription;
							couNode.DescriptionTitle = new List<DescriptionTitle> { displayDescriptionTitle };
						}
					}

				}
				AddTreeTitle(submission, leafXPathClone, codeSystem,
				new List<DescriptionTitle> { new DescriptionTitle { Code = EctdConstant.LC_ENGLISH, Description = couNode.Title } });

				if (!submission.AllNodeContent.ContainsKey(leafXPathClone))
					submission.AllNodeContent.Add(leafXPathClone, new List<IContent> { couNode });

				leafXPath = leafXPathClone;
			}
			else
			{
				leafXPath = BuildLeafXPath(refObj, leafXPath, refObj.Code);
				//Just for split code and value. Example: ich_keyword_type_101:57428057 => new code: 57428057, new description: ~2.3.~_label--P.4._product--1
				var descriptionTitles = refObj.DisplayNames.Select(x => new DescriptionTitle
				{
					Code = x.Code,
					Description = string.IsNullOrEmpty(x.Description) || x.Description.IndexOf(':') < 0 ? x.Description : x.Description.Substring(x.Description.IndexOf(':') + 1)
				}).ToList();
				var description1 = refObj.IsUpdatedTitle && refObj.SequenceTitleUpdated == submission.SequenceNumber && refObj.UpdatedDisplayNames != null && refObj.UpdatedDisplayNames.Count > 0
					? refObj.UpdatedDisplayNames.FirstOrDefault()?.Description
					: descriptionTitles.FirstOrDefault().Description?.Trim();
				var letterDescription = description1;
				// Keeps only the text between the first and second colon. Example: "a:b:c" gives
				// "b".
				letterDescription = letterDescription.IndexOf(':') > 0 ? letterDescription.Split(':')[1] : letterDescription;
				metadataNode.NodeType = NodeType.COUNODE.ToString();
				metadataNode.Name = leafXPath;

				metadataNode.TreeParentFullPath = leafXPath;
				metadataNode.DescriptionTitle = descriptionTitles;
				metadataNode.Title = letterDescription;
				if (refObj.UpdatedDisplayNames != null && refObj.UpdatedDisplayNames.Count > 0)
				{
					var updatedDescriptionTitles = refObj.UpdatedDisplayNames.Select(x => new DescriptionTitle
					{
						Code = x.Code,
						//Just for split code and value. Example: ich_keyword_type_101:57428057 => new code: 57428057
						Description = string.IsNullOrEmpty(x.Description) || x.Description.IndexOf(':') < 0 ? x.Description : x.Description.Substring(x.Description.IndexOf(':') + 1),
					}).ToList();
					metadataNode.UpdatedDescriptionTitle = updatedDescriptionTitles;
					if (refObj.IsUpdatedTitle && refObj.SequenceTitleUpdated == submission.SequenceNumber && metadataNode.UpdatedDescriptionTitle.Any())
					{
						var updateTitleDescription = metadataNode.UpdatedDescriptionTitle.FirstOrDefault(e => e.Code == EctdConstant.LC_ENGLISH)?.Description;
						var displayDescriptionTitle = metadataNode.DescriptionTitle.FirstOrDefault();
						if (displayDescriptionTitle != null)
						{
							displayDescriptionTitle.UpdatedDescription = updateTitleDescription;
							metadataNode.DescriptionTitle = new List<DescriptionTitle>() { displayDescriptionTitle };
						}
					}
				}
				AddTreeTitle(submission, leafXPath, codeSystem,
				new List<DescriptionTitle> { new DescriptionTitle { Code = EctdConstant.LC_ENGLISH, Description = metadataNode.Title } });
				if (!submission.AllNodeContent.ContainsKey(leafXPath))
					submission.AllNodeContent.Add(leafXPath, new List<IContent> { metadataNode });
			}
		}

		/// <summary>
		/// Reads code, code system and value node and return object Ectd4ReferenceObject
		/// Step 1: read code system/keyworddefinition/ Code/value/item displayName
		/// Step 2: check if node has display node and COU only has one --> look up keyword
		/// to get the items and build a title system. 
		/// </summary>
		/// <param name="keyWordCode"></param>
		/// <param name="keyWordCodeSystem"></param>
		/// <param name="componentOf1"></param>
		/// <returns></returns>
		protected virtual Ectd4ReferenceObject ProcessReferenceByNode(XElement componentOf1, string keyWordCode, string keyWordCodeSystem)
		{
			Ectd4ReferenceObject refObj = new Ectd4ReferenceObject { Code = keyWordCode, DisplayNames = new List<DescriptionTitle> { new DescriptionTitle { Code = EctdConstant.LC_ENGLISH, Description = keyWordCode, KeywordDefinitionCodeSystem = keyWordCodeSystem } }, KeyReference = string.Empty };
			var application = componentOf1.Descendants().FirstOrDefault(d => String.Compare(d.Name.LocalName, XMLNodeName.APPLICATION) == 0);
			if (application == null) return refObj;

			var referenceObject = application.Elements().FirstOrDefault(e => String.Compare(e.GetXmlNodeName(), XMLNodeName.REFERENCEDBY) == 0 && String.Compare(GetKeyWordDefinitionCode(e), keyWordCode) == 0 && String.Compare(GetKeyWordDefinitionCodeSystem(e), keyWordCodeSystem) == 0);
			//If the KeyWordCode not found, return the result directly
			if (referenceObject == null) return refObj;
			var item = GetXmlSingleNode(GetXmlSingleNode(GetXmlSingleNode(referenceObject, XMLNodeName.KEYWORDDEFINITION), XMLNodeName.VALUE), XMLNodeName.ITEM);
			var code = GetXmlSingleNode(GetXmlSingleNode(referenceObject, XMLNodeName.KEYWORDDEFINITION), XMLNodeName.CODE);
			if (code == null) return refObj;
			var currentCode = code.GetAttributeValueInXmlNode(XMLNodeName.CODE);

			var currentCodeSystem = code.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
			if (string.IsNullOrEmpty(currentCode) || string.IsNullOrEmpty(currentCodeSystem)) return refObj;
			List<DescriptionTitle> descriptionList = TemplateNodeIdMapping.GetTemplateDescriptionList(currentCodeSystem, currentCode, _languageCode);

			var displayNameXml = GetXmlSingleNode(item, XMLNodeName.DISPLAYNAME);
			var displayNameValue = METADATA_NULL_VALUE;
			if (displayNameXml != null && displayNameXml.Attributes().Any(a => String.Compare(a.Name.LocalName, XMLAttributeName.VALUE) == 0))
			{
				displayNameValue = displayNameXml.GetAttributeValueInXmlNode(XMLNodeName.VALUE);
				foreach (var title in descriptionList)
				{
					title.Description = title.Description + EctdConstant.COLON + EctdConstant.WHITESPACE + displayNameValue;
					title.KeywordDefinitionCode = keyWordCode;
					title.Value = displayNameValue;
					//If the item code have @updateMode="R", adding it to  update title node
					if ((displayNameXml.Attributes().Any(a => String.Compare(a.Name.LocalName, EctdConstant.UPDATEMODE) == 0)))
					{
						var updateMode = displayNameXml.GetAttributeValueInXmlNode(EctdConstant.UPDATEMODE);
						if (!string.IsNullOrEmpty(updateMode) && updateMode.Equals("R"))
							refObj.IsUpdatedTitle = true;
					}
				}
			}
			else
			{
				foreach (var title in descriptionList)
				{
					title.Description = title.Description + EctdConstant.COLON + EctdConstant.WHITESPACE + displayNameValue;
					title.KeywordDefinitionCode = keyWordCode;
					title.Value = displayNameValue;
				}
			}
			refObj.Code = keyWordCode;
			refObj.DisplayNames = descriptionList;
			refObj.KeyReference = currentCode;
			UpdateOrderReferenceObjects(refObj);

			return refObj;
		}

		#region protected virtual void AddTreeTitle(Submission submission, string xPath, string description)

		/// <summary>
		///split xpath into its segments, taking the ancestors of the item as the begin of complete xpath string
		/// for instance for xpath '_115429_._Module_3._3.2._3.2.S._3.2.S.7' we have 5 strings that is:
		/// "_115429_"
		/// "_115429_._Module_3"
		/// "_115429_._Module_3._3.2"
		/// "_115429_._Module_3._3.2._3.2.S"
		/// "_115429_._Module_3._3.2._3.2.S._3.2.S.7"
		///store them into submission.TreeNodeTitleIdList's key with a value of description list 
		/// </summary>
		/// <param name="submission"></param>
		/// <param name="xPath"></param>
		/// <param name="codeSystem"></param>
		/// <param name="description"></param>
		protected void AddTreeTitle(Submission submission, string xPath, string codeSystem, List<DescriptionTitle> description)
		{
			if (!submission.TreeNodeTitleList.Contains(xPath))
			{
				submission.TreeNodeTitleList.Add(xPath);
			}
			string[] paths = xPath.Split(EctdConstant.PERIOD_CHAR);

			for (int i = 0; i < paths.Length; i++)
			{
				string codeValue = string.Join(EctdConstant.PERIOD, paths.Take(i + 1));
				// Registers every prefix of the path once. Example: "a.b.c" registers "a", "a.b"
				// and "a.b.c". An existing prefix keeps the titles it was given first.
				if (!submission.TreeNodeTitleIdList.ContainsKey(codeValue))
				{
					submission.TreeNodeTitleIdList.Add(codeValue, new List<DescriptionTitle>());
					foreach (var title in description)
					{
						var titleDescription = TemplateNodeIdMapping.GetTemplateDescription(codeSystem, codeValue, title.Code);
						string descriptionDifferSingleCode = string.Empty;
						// A template translation wins. When the template returns the code
						// unchanged, the supplied title is used.
						if (codeValue != titleDescription)
							descriptionDifferSingleCode = titleDescription;
						else
							descriptionDifferSingleCode = title.Description;
						submission.TreeNodeTitleIdList[codeValue].Add(new DescriptionTitle()
						{
							Code = title.Code,
							Description = descriptionDifferSingleCode,
							UpdatedDescription = title.UpdatedDescription
						});
					}
				}
			}
		}

		#endregion protected virtual void AddTreeTitle(Submission submission, string xPath, string description)

		protected string GetDocumentReference(XElement deverdedFrom)
		{
			return GetXmlSingleNode(deverdedFrom, "documentReference/id").GetAttributeValueInXmlNode(XMLAttributeName.ROOT);
		}

		protected virtual Ectd4Leaf ProcessLeafNode(XElement xmContextNode, XElement componentOf1, Submission submission,
			string module, string codeValue, Ectd4NodeContent metadataNode = null, string leafXPath = "", List<Ectd4ReferenceObject> refs = null)
		{
			var leaf = new Ectd4Leaf(submission, module == "M1", false);
			leaf.UpdateTextAttributes = new List<string>();
			leaf.SequenceNumber = submission.SequenceNumber;
			var parentFullPath = leafXPath;
			leaf.BelongNodeContent = metadataNode;
			var id = GetXmlSingleNode(xmContextNode, XMLNodeName.ID);
			var index = id.GetAttributeValueInXmlNode(XMLAttributeName.ROOT);
			var derivedFrom = GetXmlSingleNode(xmContextNode, XMLNodeName.DERIVEDFROM);
			var root = GetDocumentReference(derivedFrom);

			var document = componentOf1.Descendants().FirstOrDefault(d => String.Compare(d.Name.LocalName, XMLNodeName.DOCUMENT) == 0 && GetXmlSingleNode(d, XMLNodeName.ID).GetAttributeValueInXmlNode(XMLAttributeName.ROOT) == root);

			leaf.TreeParentFullPath = parentFullPath;
			leaf.EctdAttributes.Add("ID", index);
			leaf.SequenceNumber = submission.SequenceNumber;
			leaf.Module = module;
			leaf.ReferencesObjects = refs;
			// Add reference document id
			leaf.ReferenceDocumentId = root;

			// The first leaf with a given document reference is stored, and later leaves with the
			// same reference are flagged as reference leaves. Leaves without a document reference
			// are neither stored nor flagged.
			if (!string.IsNullOrEmpty(root) && LeafReferences.ContainsKey(root))
				leaf.IsReferenceLeaf = true;
			else if (!string.IsNullOrEmpty(root))
				LeafReferences[root] = leaf;

			//Missing code use cou id as cou code
			if (document == null && leafXPath == EmptyCOU && xmContextNode.Name.LocalName == XMLNodeName.DOCUMENT)
				document = xmContextNode;
			if (document != null)
			{
				leaf.Title = GetXmlSingleNode(document, XMLNodeName.TITLE).GetAttributeValueInXmlNode(XMLAttributeName.VALUE);
				leaf.EctdAttributes.Add(EctdConstant.TITLE, leaf.Title);
				var reference = GetXmlSingleNode(document, "text/reference").GetAttributeValueInXmlNode(XMLAttributeName.VALUE);
				var updateMode = GetXmlSingleNode(document, XMLNodeName.TITLE).GetAttributeValueInXmlNode(EctdConstant.UPDATEMODE);
				if (!string.IsNullOrEmpty(updateMode))
				{
					leaf.UpdateMode = updateMode;
					leaf.UpdatedTitle = leaf.Title;
					//Sometimes the title is updated by eu-remote, but the updatedMode is empty in the title node, so we need to get reference Rootid
					//Example: \m5\ru_elneren5_2-1-3.xml
					if (leafXPath == EmptyCOU && string.IsNullOrEmpty(leaf.ReferenceDocumentId))
						leaf.ReferenceDocumentId = GetXmlSingleNode(document, XMLNodeName.ID).GetAttributeValueInXmlNode(XMLAttributeName.ROOT);
				}
				if (!string.IsNullOrEmpty(reference))
				{
					var isChangeTitle = GetXmlSingleNode(document, "text/reference").GetAttributeValueInXmlNode("isChangeTitle");
					if (reference.Contains(EctdConstant.CURRENT_PARENT_DIRCTORY) && string.IsNullOrEmpty(isChangeTitle))
					{
						leaf.IsChangeTitle = true;
					}
					//Due to some session file reference to other module in the last communication
					//Example: Rule_ID_ectd_3.2_EU_XML.0123_Rule_5
					if (reference.Contains(EctdConstant.CURRENT_PARENT_DIRCTORY))
					{
						leaf.IsReferenceLeaf = true;
					}
					else
					{
						// The first folder of the href selects a ModuleType after upper-casing, so
						// "m2" and "M2" match the same value. A different module marks a
						// cross-module reference.
						var hrefFolder = reference.Replace(@"\", @"/").Trim('/').Trim('~').Split('/');
						//Sometimes the module folder maybe not in lower case, we need change it to upper case
						//example: \Rule_ID_ectd_3.2_EU_XML.0005_Rule_3\m2\Eu\_References\m2_es_par_ser_w_10_annexrisksobser_01.pdf

						if (Enum.TryParse(hrefFolder[0].ToUpper(), out ModuleType outModule))
						{
							//For the session file, if there has a reference to other module only, should regard this leaf to reference leaf
							//Example: Rule_ID_ectd_3.2_EU_XML.0045_Rule_3\m4\eu\r2_m4_18c_03_cdv_r2.xml
							if (leaf.Module != outModule.ToString())
								leaf.IsReferenceLeaf = true;
						}
					}
					if (!leaf.IsReferenceLeaf)
					{
						//A reference already used by another leaf makes this leaf a reference leaf
						if (submission.XHrefsReferences.ContainsKey(reference))
						{
							leaf.IsReferenceLeaf = true;
						}
						else
						{
							submission.XHrefsReferences[reference] = new List<string>();
						}
					}
				}
				leaf.EctdAttributes.Add(XMLAttributeName.XLINK_HREF, reference);
				var text = GetXmlSingleNode(document, EctdConstant.TEXT);
				if (text != null)
				{
					leaf.EctdAttributes.Add(EctdConstant.INTEGRITYCHECKALGORITHM, text.GetAttributeValueInXmlNode(EctdConstant.INTEGRITYCHECKALGORITHM));
					var language = text.Attribute(EctdConstant.LANGUAGE);
					var encoding = text.Attribute(EctdConstant.CHARSET);
					if (language != null)
					{
						leaf.EctdAttributes.Add(language.Name.ToString(), language.Value.ToString());
					}
					if (encoding != null)
					{
						leaf.EctdAttributes.Add(encoding.Name.ToString(), encoding.Value.ToString());
					}
					var textAttributes = text.Attribute(EctdConstant.UPDATEMODE);
					if (textAttributes != null)
					{
						foreach (var item in text.Attributes().ToArray())
						{
							leaf.UpdateTextAttributes.Add(item.Name.ToString());
						}
					}
					var regionVersion = leaf.Submission.RegionInformation.RegionVersion;
					// Charset placeholders are looked up under the code system "n/a" followed by
					// the region version.
					var placeHolderList = TemplateNodeIdMapping.GetTemplateDescriptionList("n/a" + regionVersion, text.GetAttributeValueInXmlNode(XMLAttributeName.CHARSET), _languageCode);
					if (placeHolderList.Count > 0)
					{
						leaf.CharacterCode = placeHolderList;
					}
				}
				var integrityCheck = GetXmlSingleNode(document, "text/integrityCheck");
				if (integrityCheck != null)
				{
					leaf.EctdAttributes.Add(EctdConstant.INTEGRITYCHECK, integrityCheck.Value.ToString());
					leaf.IntegrityCheck = integrityCheck.Value;
				}
				//get document Reference
				var documentReference = GetXmlSingleNode(derivedFrom, "documentReference/id");
				var documentReferenceId = documentReference != null ? documentReference.Attributes().FirstOrDefault(a => String.Compare(a.Name.LocalName, EctdConstant.EXTENSION) == 0) : null;
				if (documentReferenceId != null)
				{
					leaf.EctdAttributes.Add(EctdConstant.EXTENSION, documentReferenceId.Value);
				}
				ProcessRegionSpecificAttributes(leaf, xmContextNode, document, derivedFrom);
			}
			// The priority number sits on the context of use's parent component. It is read even
			// when no document was found.
			var priorityNumber = GetXmlSingleNode(xmContextNode.Parent, XMLNodeName.PRIORITYNUMBER).GetAttributeValueInXmlNode(XMLAttributeName.VALUE);
			leaf.EctdAttributes[EctdConstant.PRIORITYNUMBER] = priorityNumber;

			var Description = GetXmlSingleNode(document, "text/description").GetAttributeValueInXmlNode(XMLAttributeName.VALUE);
			leaf.EctdAttributes[EctdConstant.DESCRIPTION] = Description;
			ProcessLeafNodeLifeCycle(xmContextNode, document, leaf, root);

			if (!submission.AllNodeContent.ContainsKey(parentFullPath))
			{
				var code = GetXmlSingleNode(xmContextNode, XMLNodeName.CODE);
				var codeSystem = code.GetAttributeValueInXmlNode(EctdConstant.CODESYSTEM);
				List<DescriptionTitle> descriptionTitles = TemplateNodeIdMapping.GetTemplateDescriptionList(codeSystem, codeValue, _languageCode);
				AddTreeTitle(submission, parentFullPath, codeSystem, descriptionTitles);

				submission.AllNodeContent.Add(parentFullPath, new List<IContent> { leaf });
			}
			else
			{
				submission.AllNodeContent[parentFullPath].Add(leaf);
			}
			leaf.EctdAttributes.Add(EctdConstant.CODE, codeValue);
			return leaf;
		}
		protected virtual void ProcessRegionSpecificAttributes(Ectd4Leaf leaf, XElement xmContextNode, XElement document, XElement derivedFrom)
		{
			// Default behaviour, ignore region specific attributes
		}

		protected void ProcessAllSubNodes(Submission submission, XElement contextOfUse)
		{
			var code = GetXmlSingleNode(contextOfUse, EctdConstant.CODE);
			if (code == null)
				return;
			var codeValue = code.GetAttributeValueInXmlNode(EctdConstant.CODE);
			var codeSystem = code.GetAttributeValueInXmlNode(EctdConstant.CODESYSTEM);
			// Get the form section code from the name, if the code system is MISSING_FORM_SECTION_NAME
			codeValue = GetFormalSectionCode(codeValue, codeSystem);
			var codeSections = codeValue.Split(EctdConstant.PERIOD_CHAR);
			var module = GetModuleFromXPaths(codeSections);

			for (int i = 0; i < codeSections.Length; i++)
			{
				string leafXPath = string.Join(EctdConstant.PERIOD, codeSections.Take(i + 1));

				if (!submission.AllNodeContent.ContainsKey(leafXPath))
				{
					AddNodeToSubmission(submission, leafXPath, codeSystem, module);
				}
			}
		}

		protected virtual void ProcessContent(Submission submission, XDocument xmlDocument, string expandNode, int nextLeaf)
		{
			if (xmlDocument != null)
			{
				var processModules = new Dictionary<string, bool>();

				var root = xmlDocument.Root;

				foreach (var item in Modules)
				{
					processModules.Add(item, false);
				}

				#region Process GetAll

				if (root != null)
				{
					var submissionUnit = root.Descendants().FirstOrDefault(u => String.Compare(u.GetXmlNodeName(), XMLNodeName.SUBMISSIONUNIT) == 0);
					if (submissionUnit == null) return;
					var components = GetXmlNodes(submissionUnit, XMLNodeName.COMPONENT);
					IEnumerable<XElement> contextOfUses = null;
					var SequenceNumber = submission.SequenceNumber;
					//if processing group sequence, componentOf1 should be root's sequence
					if (submission is IGroupSubmission && (submission as IGroupSubmission).PrimarySubmission != null)
					{
						SequenceNumber = (submission as IGroupSubmission).PrimarySubmission.SequenceNumber;
					}
					var componentOf1 = submissionUnit.Elements().FirstOrDefault(s => String.Compare(s.GetXmlNodeName(), XMLNodeName.COMPONENTOF1) == 0 &&
						s.Elements().Any(seq => seq.GetXmlNodeName() == XMLNodeName.SEQUENCENUMBER && seq.Attribute(XMLAttributeName.VALUE)?.Value == SequenceNumber));

					// Search mode handles every context of use in the configured modules and
					// returns early, before the expand path runs.
					if (_readMode == ReadModeType.SearchContent)
					{
						contextOfUses = components.Elements().Where(com => String.Compare(com.GetXmlNodeName(), XMLNodeName.CONTEXTOFUSE) == 0
							&& com.Elements().Any(c => IsModuleProcessSearchContent(c)));

						ProcessSearchContent(xmlDocument.Root, contextOfUses.ToList(), componentOf1, submission, expandNode);
						ProcessLeafEmptyCOU(submission, submissionUnit, components);

						return;
					}

					if (_readMode == ReadModeType.GetLeafChildren && _processingMode == EctdProcessMode.Normal)
					{
						ProcessCurrentNode(submission, componentOf1, components, expandNode, nextLeaf);
						ProcessLeafEmptyCOU(submission, submissionUnit, components);
						return;
					}

					#region GetAll

					string templateNodeId, templateIndicationNodeId;
					GetEctd4TemplateNodeId(expandNode, out templateNodeId, out templateIndicationNodeId);
					contextOfUses = components.Elements().Where(com => String.Compare(com.GetXmlNodeName(), XMLNodeName.CONTEXTOFUSE) == 0
					&& com.Elements().Any(c => IsNodeBelongToParentNode(c, templateNodeId)));
					//Process ContextOfUse belong to subNode from expandNode
					//GetSubNodes
					contextOfUses = components.Elements().Where(com => String.Compare(com.GetXmlNodeName(), XMLNodeName.CONTEXTOFUSE) == 0 && com.Elements().Any(c => IsSubNodeBelongToParentNode(c, templateNodeId)));

					// Subnode
					ProcessSubNode(submission, contextOfUses, expandNode, componentOf1, components);
					// Current Node
					ProcessCurrentNode(submission, componentOf1, components, expandNode, nextLeaf);

					#endregion GetAll
				}

				#endregion Process GetAll
			}
		}

		#region Add Node To Submission

		/// <summary>
		/// Add the node to subsmission content list
		/// </summary>
		/// <param name="submission"></param>
		/// <param name="codeValue"></param>
		/// <param name="codeSystem"></param>
		/// <param name="module"></param>
		protected void AddNodeToSubmission(Submission submission, string codeValue, string codeSystem, string module)
		{
			List<DescriptionTitle> descriptionTitles = TemplateNodeIdMapping.GetTemplateDescriptionList(codeSystem, codeValue, _languageCode);
			foreach (var titlePair in descriptionTitles)
			{
				if (titlePair.Description == codeValue)
				{
					var modulesCodeSections = codeValue.Split(EctdConstant.PERIOD_CHAR);

					// Without a template title, the node is named from the module. Example:
					// "_Module_3._3.2" in module 3 gives "m3._3.2" in sentence case.
					titlePair.Description = StringHelper.ToSentenceCase("m" + module + EctdConstant.PERIOD + string.Join(EctdConstant.PERIOD, modulesCodeSections, 1, modulesCodeSections.Length - 1));
				}
				else
				{
					titlePair.Description = titlePair.Description.ToSentenceCase();
				}
			}
			var description = TemplateNodeIdMapping.GetTemplateDescription(codeSystem, codeValue, _languageCode);
			if (description == codeValue)
			{
				var modulesCodeSections = codeValue.Split(EctdConstant.PERIOD_CHAR);

				description = "m" + module + EctdConstant.PERIOD + string.Join(EctdConstant.PERIOD, modulesCodeSections, 1, modulesCodeSections.Length - 1);
			}
			var contentNode = new Ectd4NodeContent
			{

				Name = codeValue,
				TreeParentFullPath = codeValue,
				Title = description,
				DescriptionTitle = descriptionTitles,
				Module = "M" + module,
				CodeSystem = codeSystem,
				NodeType = NodeType.MODULECODE.ToString(),
				Submission = submission
			};

			if (!submission.AllNodeContent.ContainsKey(codeValue))
			{
				AddTreeTitle(submission, codeValue, codeSystem, descriptionTitles);
				submission.AllNodeContent.Add(codeValue, new List<IContent> { contentNode });
			}
			else
			{
				submission.AllNodeContent[codeValue].Add(contentNode);
			}
		}

		#endregion Add Node To Submission

		/// <summary>
		/// Get the submission information. The information appear in ectd-xml/m1.xml. The below are some important XML Node
		/// keys:documentsequencenumber
		/// keys:id/root
		/// keys:effectiveTime/value (Submission time)
		/// keys:responsiblePerson/name
		/// </summary>
		/// <param name="submission"></param>
		/// <param name="xmlDocument"></param>
		/// <returns></returns>
		protected virtual void ProcessInformation(Submission submission, XDocument xmlDocument)
		{
			if (xmlDocument != null)
			{
				var root = xmlDocument.Root;
				if (root != null)
				{
					var region = new Ectd4Region();

					// Suport 3.3
					var regionSupport = new Ectd4RegionSupport();
					region.RegionName = regionSupport.GetDtdRegion(xmlDocument);
					var dtdVersion = regionSupport.GetDtdVersion(xmlDocument);
					region.DTDVersion = dtdVersion;
					region.RegionVersion = dtdVersion; // Set Default region version
					region.DTDVersionDescription = regionSupport.GetDtdDescription(xmlDocument);
					submission.IchVersion = regionSupport.GetICHVersion(xmlDocument);
					submission.IchVersionDescription = regionSupport.GetICHVersionDescription(xmlDocument);
					submission.RegionInformation = region;
					submission.Description = GetSubmissionDescription(xmlDocument);
				}
			}
		}

		#region protected void ProcessLeafNodeLifeCycle(XElement xmContextNode, XElement refDocument, Ectd4Leaf leaf, string refDocumentId)

		protected virtual void ProcessLeafNodeLifeCycle(XElement xmContextNode, XElement refDocument, Ectd4Leaf leaf, string refDocumentId)
		{
			var leafLifeCycle = GetXmlSingleNode(xmContextNode, XMLNodeName.STATUSCODE);

			var lifeCycleValue = leafLifeCycle.GetAttributeValueInXmlNode(XMLNodeName.CODE);
			var operation = "";
			if (!string.IsNullOrEmpty(lifeCycleValue))
			{
				// Lifecycle codes must be keys of LeafOperationDictionary. Any other non-empty
				// statusCode value makes the indexer throw KeyNotFoundException.
				operation = LeafOperationDictionary[lifeCycleValue];
			}

			var replaceBys = GetXmlNodes(xmContextNode, XMLNodeName.REPLACEMENTOF);

			foreach (var replaceBy in replaceBys)
			{
				if (replaceBy != null)
				{
					// Any replacementOf element forces the replace operation, whatever statusCode
					// says. Several replaced ids are collected into one comma-separated
					// ModifiedLeafId.
					operation = LeafOperationDictionary["replace"];
					var contextOfUse = GetXmlSingleNode(replaceBy, XMLNodeName.RELATEDCONTEXTOFUSE);
					var id = GetXmlSingleNode(contextOfUse, XMLNodeName.ID).GetAttributeValueInXmlNode(XMLAttributeName.ROOT);
					if (string.IsNullOrEmpty(leaf.ModifiedLeafId))
						leaf.ModifiedLeafId = id;
					else
						leaf.ModifiedLeafId = leaf.ModifiedLeafId + "," + id;
				}
			}
			// Rule_Id_ectd_3.2_EU_XML.0008_Rule_3
			//Rule_ID_ectd_3.2_EU_XML.0122_Rule_1 in eu-remove test case ContextOfUse had not DocumentReference node, need to returen the newleaf directly
			if (refDocument == null)
			{
				//need update refDocumentId to the current leafID
				//And modified=id,outcome=delete
				if (operation == "delete")
				{
					leaf.ModifiedLeafId = leaf.LeafId;
				}
				else
				{
					operation = "reuse";
					leaf.ModifiedLeafId = refDocumentId;
				}
			}
			else
			{
				//delete operation should delete own , so remove the modified leaf ID modifiedLeaf = id
				if (operation == "delete")
				{
					leaf.ModifiedLeafId = leaf.LeafId;
				}
				//reuse operation , should clean, modified the leaf to the referenced Document
				else if (operation == "reuse")
				{
					leaf.ModifiedLeafId = refDocumentId;
					leaf.IsReferenceLeaf = false;
				}
			}

			// Rule_Id_ectd_3.2_EU_XML.0281_Rule_9
			// This document has same documentReference, and title has been updated from previous eCTD, and the status is not suspended.
			// A leaf whose title was replaced is treated as a reuse of the referenced document
			if (!string.IsNullOrEmpty(leaf.UpdateMode) && leaf.UpdateMode.Equals("R") && !string.IsNullOrEmpty(leaf.UpdatedTitle) && !string.IsNullOrEmpty(refDocumentId) && operation != "delete")
			{
				operation = "reuse";
				leaf.IsReferenceLeaf = false;
				leaf.ModifiedLeafId = refDocumentId;
			}

			//set attributes
			leaf.EctdAttributes[EctdConstant.OPERATION] = operation;
		}

		#endregion protected void ProcessLeafNodeLifeCycle(XElement xmContextNode, XElement refDocument, Ectd4Leaf leaf, string refDocumentId)
		#region protected virtual void ProcessGetLeaf(Submission submission, List<XmlNode> xmlNodes, Dictionary<string, List<IContent>> allNodeContent)

		#region Process Get Leaf Methods

		protected virtual void ProcessCurrentNode(Submission submission, XElement componentOf1, IEnumerable<XElement> components, string expandNode, int nextLeaf)
		{
			//Nodes which need to display
			IEnumerable<XElement> contextOfUses = null;
			string templateNodeId, metaDataXpath;
			// Reset first, so a caller that sees -1 knows no further page follows unless the check
			// at the end sets it again.
			submission.NextLeaf = -1;
			//The max number of nodes proccessing each call
			int MaxNumberOfNodesPerRequest = GetMaxNumberOfNodesToProccessing();
			var cdisCode = GetEctd4TemplateNodeId(expandNode, out templateNodeId, out metaDataXpath);
			if (_readMode == ReadModeType.GetLeafChildren)
			{
				contextOfUses = components.Where(com => com.Elements().Any(c => IsNodeBelongToCurrentModule(c)));
			}
			else
			{
				if (string.IsNullOrEmpty(metaDataXpath) && string.IsNullOrEmpty(cdisCode))
					contextOfUses = components.Where(com => com.Elements().Any(c => String.Compare(c.GetXmlNodeName(), XMLNodeName.CONTEXTOFUSE) == 0 && IsCurrrentNode(c, templateNodeId)));
				else if (!string.IsNullOrEmpty(metaDataXpath) && string.IsNullOrEmpty(cdisCode))
					contextOfUses = components.Where(com => com.Elements().Any(c => IsCurrentMetadata(c, metaDataXpath, componentOf1)));
				else
					contextOfUses = components.Where(com => com.Elements().Any(c => IsCurrentCDisFolder(c, cdisCode, componentOf1)));
			}

			var Cous = contextOfUses.ToList();
			//If the contextOfUses node is reach to the %N, should delete other contextOfUses node
			if (nextLeaf >= 0)
			{
				// Pages the matched context-of-use nodes: skips nextLeaf and takes at most
				// MaxNumberOfNodesPerRequest. Example: 2000 nodes, limit 800, nextLeaf 1600 gives
				// Skip(1600).Take(400); nextLeaf 0 gives Skip(0).Take(800). A negative nextLeaf
				// turns paging off, and every node is processed.
				int RemainNum = (nextLeaf + MaxNumberOfNodesPerRequest) < Cous.Count ? MaxNumberOfNodesPerRequest : Cous.Count - nextLeaf;
				Cous = Cous.Skip(nextLeaf).Take(RemainNum).ToList();
			}
			foreach (var contextUses in Cous)
			{
				var currentLeaf = new Ectd4Leaf(submission, false, false);
				currentLeaf.SequenceNumber = submission.SequenceNumber;
				var xmlLeaf = currentLeaf;
				var xmContextNode = GetXmlSingleNode(contextUses, XMLNodeName.CONTEXTOFUSE);
				if (xmContextNode == null) continue;
				var code = GetXmlSingleNode(xmContextNode, XMLNodeName.CODE);
				if (code != null)
				{
					var codeSystem = code.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
					// Get the form section code from the name, if the code system is MISSING_FORM_SECTION_NAME
					var codeValue = code.GetAttributeValueInXmlNode(XMLNodeName.CODE);
					codeValue = GetFormalSectionCode(codeValue, codeSystem);
					if (string.IsNullOrEmpty(codeValue))
					{
						continue;
					}

					ProcessAllSubNodes(submission, xmContextNode);

					xmlLeaf = AddCurrentLevelNodesToSubmission(submission, componentOf1, xmContextNode, code, codeValue, expandNode, codeSystem);
				}
				else
				{
					//Some xml xmlNode have no code xml xmlNode like this sample
					//<contextOfUse>
					//<id root="136409"></id>
					//<component>
					var Id = GetXmlSingleNode(xmContextNode, XMLNodeName.ID).GetAttributeValueInXmlNode(XMLAttributeName.ROOT);
					xmlLeaf.EctdAttributes.Add("ID", Id);

					// NO-CODE Leafs will be added under fake node "EmptyCOU"
					if (!submission.AllNodeContent.ContainsKey(EmptyCOU))
					{
						submission.AllNodeContent.Add(EmptyCOU, new List<IContent> { xmlLeaf });
					}
					else
						submission.AllNodeContent[EmptyCOU].Add(xmlLeaf);
				}

				// Update sequence number and content list if priority in submission
				ProcessUpdateLeafPriority(contextUses, xmlLeaf);
			}

			// Need continue if xmlelement count more than MaxNumberOfNodesPerRequest
			if (nextLeaf >= 0 && nextLeaf + MaxNumberOfNodesPerRequest < contextOfUses.Count())
			{
				// Signals the next page to the caller. NextLeaf stays -1 when this page reached
				// the end. Example: 2000 nodes, nextLeaf 800, limit 800: 1600 < 2000, so NextLeaf
				// becomes 1600. With nextLeaf 1600, 2400 is not below 2000, so NextLeaf stays -1.
				submission.NextLeaf = nextLeaf + MaxNumberOfNodesPerRequest;
			}
		}

		private void ProcessUpdateLeafPriority(XElement component, Ectd4Leaf leaf)
		{
			var priorityNumber = GetXmlSingleNode(component, XMLNodeName.PRIORITYNUMBER);
			if (priorityNumber == null) return;
			leaf.UpdateMode = string.IsNullOrEmpty(leaf.UpdateMode) ?
				priorityNumber.GetAttributeValueInXmlNode(EctdConstant.UPDATEMODE) : leaf.UpdateMode;
			var sequensce = priorityNumber.GetAttributeValueInXmlNode(XMLAttributeName.VALUE);
			leaf.PriorityNumber = sequensce;
			leaf.UpdatePriorityNumber = leaf.PriorityNumber;
		}

		#endregion Process Get Leaf Methods

		/// <summary>
		/// Add the sub nodes of the expanded node to the submission
		/// </summary>
		/// <param name="submission"></param>
		/// <param name="contextOfUses"></param>
		/// <param name="expandNode"></param>
		/// <param name="componentOf1"></param>
		/// <param name="components"></param>
		/// <returns></returns>
		protected virtual void ProcessSubNode(Submission submission, IEnumerable<XElement> contextOfUses, string expandNode, XElement componentOf1, IEnumerable<XElement> components)
		{
			if (contextOfUses == null || !contextOfUses.Any()) return;

			//decide the level of XPath
			var results =
				contextOfUses.GroupBy(c => GetSubNextNode(expandNode, c))
					.OrderBy(e => ParseNodeContent(e.Key));

			foreach (var group in results)
			{
				var code = GetXmlSingleNode(group.First(), "code");
				if (code == null)
					continue;
				var codeValue = code.GetAttributeValueInXmlNode(XMLNodeName.CODE);
				var codeSystem = code.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
				// Get the form section code from the name, if the code system is MISSING_FORM_SECTION_NAME
				codeValue = GetFormalSectionCode(codeValue, codeSystem);
				if (string.IsNullOrEmpty(codeValue))
				{
					continue;
				}

				var codeSections = codeValue.Split(EctdConstant.PERIOD_CHAR);

				var leafXPath = group.Key;

				var module = GetModuleFromXPaths(codeSections);
				if (submission.AllNodeContent.ContainsKey(leafXPath))
				{
					//The sequence node has been added
					continue;
				}
				else
				{
					AddNodeToSubmission(submission, leafXPath, codeSystem, module);
				}
			}
		}

		//ectd 3.3, module2 should be mapped to module number "20" etc
		protected virtual string GetModuleFromXPaths(string[] xPaths)
		{
			if (!xPaths[0].Contains(EctdConstant.UNDER_SCORE)) return string.Empty;
			// The module is the last character of the first segment. Example: "_Module_3" gives
			// "3". A first segment without an underscore gives an empty module. A two-digit module
			// would yield only its last digit.
			return xPaths[0].Substring(xPaths[0].Length - 1);
		}

		protected virtual bool SearchContextOfUse(XElement contextOfUse, XElement componentOf1, ReadModeType readModeType, string searchParam)
		{
			if (readModeType == ReadModeType.GetAllByLeafId)
			{
				return String.Compare(GetXmlSingleNode(contextOfUse, XMLNodeName.ID).GetAttributeValueInXmlNode(XMLAttributeName.ROOT), searchParam) == 0;
			}
			else if (readModeType == ReadModeType.GetAllByDocumentId)
			{
				return String.Compare(GetXmlSingleNode(contextOfUse, "derivedFrom/documentReference/id").GetAttributeValueInXmlNode(XMLAttributeName.ROOT), searchParam) == 0;
			}
			else if (readModeType == ReadModeType.GetAllByHref)
			{
				var docRef = GetXmlSingleNode(contextOfUse, "derivedFrom/documentReference/id").GetAttributeValueInXmlNode(XMLAttributeName.ROOT);
				var document = GetDescendantsElements(componentOf1, XMLNodeName.DOCUMENT)
					.FirstOrDefault(d => String.Compare(GetXmlSingleNode(d, XMLNodeName.ID).GetAttributeValueInXmlNode(XMLAttributeName.ROOT), docRef) == 0);
				if (document == null) return false;
				searchParam = searchParam.Replace(@"\", @"/").ToLower();
				// The search text is normalized to forward slashes and lower case before the
				// document href is tested as a substring of it.
				if (searchParam.Contains(GetXmlSingleNode(document, "text/reference").GetAttributeValueInXmlNode(XMLAttributeName.VALUE))) return true;
			}
			return false;
		}

		/// <summary>
		/// Get Leafs.
		/// Can search by id or document id
		/// Update for Bundle Application which don't have these two node:
		/// 
		///	  <appliedTo typeCode="BUNDLED" contextConductionInd="false">
		///		<substance typeCode="SUBJ" contextConductionInd="false">
		///		  <manufacturingOrQualityControlSite typeCode="PRD" contextConductionInd="false">
		///			<qualityControlSite typeCode="LOC" contextConductionInd="false">
		///			  <id root="14996"/>
		///			  <code code="104753"/>
		///			</qualityControlSite>
		///		  </manufacturingOrQualityControlSite>
		///		</substance>
		///	  </appliedTo>
		///
		/// </summary>
		/// <param name="submission"></param>
		/// <param name="xmlDocument"></param>
		/// <param name="modules"></param>
		/// <param name="searchParam"></param>
		/// <param name="readModeType"></param>
		protected virtual void ProcessGetLeaf(Submission submission, XDocument xmlDocument, string modules, string searchParam, ReadModeType readModeType)
		{
			var root = xmlDocument.Root;
			if (root != null)
			{
				var submissionUnit = root.Descendants().FirstOrDefault(u => String.Compare(u.GetXmlNodeName(), XMLNodeName.SUBMISSIONUNIT) == 0);
				var components = GetXmlNodes(submissionUnit, XMLNodeName.COMPONENT);
				IEnumerable<XElement> contextOfUses = null;

				var contextOfUses1 = components.Elements().Where(com => String.Compare(com.GetXmlNodeName(), XMLNodeName.CONTEXTOFUSE) == 0);
				var SequenceNumber = submission.SequenceNumber;
				//if processing group sequence, componentOf1 should be root's sequence
				if (submission is IGroupSubmission && (submission as IGroupSubmission).PrimarySubmission != null)
				{
					SequenceNumber = (submission as IGroupSubmission).PrimarySubmission.SequenceNumber;
				}
				var componentOf1 = submissionUnit.Elements().FirstOrDefault(s => String.Compare(s.GetXmlNodeName(), XMLNodeName.COMPONENTOF1) == 0 &&
					s.Elements().Any(seq => seq.GetXmlNodeName() == XMLNodeName.SEQUENCENUMBER && seq.Attribute(XMLAttributeName.VALUE)?.Value == SequenceNumber));
				var contextOfUses2 = contextOfUses1.Where(c => SearchContextOfUse(c, componentOf1, readModeType, searchParam));
				contextOfUses = contextOfUses2.ToList();
				foreach (var contextUses in contextOfUses)
				{
					var code = GetXmlSingleNode(contextUses, EctdConstant.CODE);
					if (code == null)
						continue;
					var codeValue = code.GetAttributeValueInXmlNode(EctdConstant.CODE);
					var codeSystem = code.GetAttributeValueInXmlNode(EctdConstant.CODESYSTEM);
					// Get the form section code from the name, if the code system is MISSING_FORM_SECTION_NAME
					codeValue = GetFormalSectionCode(codeValue, codeSystem);
					var codeSections = codeValue.Split(EctdConstant.PERIOD_CHAR);
					var module = GetModuleFromXPaths(codeSections);
					if (!_processModule.Contains(module))
					{
						continue;
					}

					AddCurrentLevelNodesToSubmission(submission, componentOf1, contextUses, code, codeValue, "", codeSystem);
				}
			}
		}

		#endregion protected virtual void ProcessGetLeaf(Submission submission, List<XmlNode> xmlNodes, Dictionary<string, List<IContent>> allNodeContent)

		protected virtual bool IsReferenceNode(XElement codeXml)
		{
			var xmlName = codeXml.GetXmlNodeName();
			if (string.Compare(xmlName, XMLNodeName.REFERENCEDBY) != 0) return false;
			var tpCode = codeXml.GetAttributeValueInXmlNode(XMLNodeName.TYPECODE);
			if (!tpCode.Equals(EctdConstant.TYPECODE_REFR)) return false;
			return true;
		}

		#endregion Process Methods

		#endregion BL Methods

		#region protected virtual string GetSubmissionDescription(XDocument xDoc)

		/// <summary>
		/// get description
		/// <title value="resulting v4.1 from converted v-4.0 including Enum correction"/>
		/// </summary>
		/// <param name="xDoc"></param>
		/// <returns></returns>
		protected virtual string GetSubmissionDescription(XDocument xDoc)
		{
			if (xDoc == null) return "";
			var root = xDoc.Root;
			var submissionUnit = root.Descendants()
			.FirstOrDefault(u => String.Compare(u.GetXmlNodeName(), XMLNodeName.SUBMISSIONUNIT) == 0);
			if (submissionUnit == null) return "";
			var titleXml = GetXmlSingleNode(submissionUnit, XMLNodeName.TITLE);
			if (titleXml == null) return "";
			var value = GetXmlNodeAttribute(titleXml, XMLAttributeName.VALUE);
			if (!string.IsNullOrEmpty(value))
			{
				return value;
			}
			return "";
		}

		#endregion protected virtual string GetSubmissionDescription(XDocument xDoc)
		#region Get Key Word Definition value

		//IG 3.2 ,Technical for PMDA, needs to change to EU node
		//7.2.	The created 3.2.R format is:

		//3.2.R.1.0  _3.2.R_1
		//3.2.R.1.1.0  _3.2.R_1_1
		//3.2.R.2.0   _3.2.R_2
		//3.2.R.3.0 _3.2.R_3
		//3.2.R.4.0 _3.2.R_4
		//3.2.R.1.1.1   _3.2.R_1_1_1
		//3.2.R.1.1.2 _3.2.R_1_1_2
		//3.2.R.1.1.3 _32R_1_1_3
		//3.2.R.1.1.4 _32R_1_1_4

		private Version ParseNodeContent(string key)
		{
			//_module_3.3.4.1

			string verSion = "0.0";
			//Version is not included in the 3.22 content and also the 3.3 content
			Version version = new Version(verSion);
			if (string.IsNullOrEmpty(key)) return version;
			//Required for some testcases
			key = key.ToUpper();
			try
			{
				//if key contains .P ,.A,.R following by "."  should be remove
				Match reg = Regex.Match(key, @"(\.[A-Z]+)");
				if (reg.Success)
				{
					// Replace removes every occurrence of the matched text, not only the first.
					key = key.Replace(reg.Value, "");
				}
				var match = Regex.Match(key, @"(\d+(\.\d+)+)");

				if (match.Success)
				{
					verSion = match.Groups[1].Value;
				}
				//Sometimes the form of code may be not correct, for example,  _Module_3._3.2._3.2.S._3.2.S.1_.1._3.2.P._3.2P.2 , pay attention to _3.2.S.I_.1 and _3.2.P._3.2P.2
				version = new Version(verSion);
			}
			catch
			{
				//Just for support the v3.2 standard
				verSion = "0.0";
				version = new Version(verSion);
			}
			return version;
		}

		protected string GetKeyWordDefinitionCode(XElement referencedByNode)
		{
			var item = GetXmlSingleNode(GetXmlSingleNode(GetXmlSingleNode(referencedByNode, XMLNodeName.KEYWORDDEFINITION), XMLNodeName.VALUE), XMLNodeName.ITEM);
			if (item == null) return string.Empty;
			var code = item.GetAttributeValueInXmlNode(XMLNodeName.CODE);
			return string.IsNullOrEmpty(code) ? string.Empty : code;
		}

		protected string GetKeyWordDefinitionCodeSystem(XElement referencedByNode)
		{
			var item = GetXmlSingleNode(GetXmlSingleNode(GetXmlSingleNode(referencedByNode, XMLNodeName.KEYWORDDEFINITION), XMLNodeName.VALUE), XMLNodeName.ITEM);
			if (item == null) return string.Empty;
			var codeSys = item.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
			return string.IsNullOrEmpty(codeSys) ? string.Empty : codeSys;
		}

		protected virtual string GetMetadataValueFromDossierKeyReferences(Submission submission, string keyWordCode, string keyWordCodeSystem)
		{
			List<DescriptionTitle> descriptionList = TemplateNodeIdMapping.GetTemplateDescriptionList(keyWordCodeSystem, keyWordCode, EctdConstant.LC_ENGLISH, true);
			string result = "";
			if (descriptionList != null && descriptionList.Count >= 1)
			{
				// us_form_type keywords use the template description. All others use the template
				// value. With neither, the value falls back to the dossier's earlier key
				// references.
				if (!string.IsNullOrEmpty(descriptionList[0].Value) && !keyWordCode.StartsWith(US_FORM_TYPE))
				{
					return keyWordCode + EctdConstant.COLON + descriptionList[0].Value;
				}
				else if (!string.IsNullOrEmpty(descriptionList[0].Description) && keyWordCode.StartsWith(US_FORM_TYPE))
				{
					return keyWordCode + EctdConstant.COLON + descriptionList[0].Description;
				}
			}
			var descriptionTitleFromRef = GetKeyReferencesDescriptionTitle(keyWordCode, keyWordCodeSystem, submission);
			if (descriptionTitleFromRef == null) return result;
			result = descriptionTitleFromRef?.Description;
			return result;
		}

		private string GetEctd4TemplateNodeId(string expandNode, out string templateNodeId, out string metaDataXpath)
		{
			templateNodeId = string.Empty;
			metaDataXpath = string.Empty;
			var cdisCode = string.Empty;
			try
			{
				// The expand node is normally JSON. If parsing fails, the raw string is used as
				// the template node id, so plain dotted paths still work.
				var ectdNode = JsonConvert.DeserializeObject<Ectd4ExpandModel>(expandNode);
				if (ectdNode != null)
				{
					templateNodeId = !string.IsNullOrEmpty(ectdNode.TemplateNodeId) ? ectdNode.TemplateNodeId : "";
					metaDataXpath = !string.IsNullOrEmpty(ectdNode.MetaDataList) ? ectdNode.MetaDataList : "";
					cdisCode = !string.IsNullOrEmpty(ectdNode.CDISInfoPath) ? ectdNode.CDISInfoPath : "";
				}
			}
			catch
			{
				//For support for 3.2 standard, 3.2 standard node id has not be transformated to JSON format
				templateNodeId = expandNode;
			}

			return cdisCode;
		}

		/// <summary>
		/// Support add search content nodes\meta data nodes\group title nodes which has not been displayed in the expand node in expand mode.
		/// </summary>
		/// <param name="root"></param>
		/// <param name="contextOfUses"></param>
		/// <param name="componentOf1"></param>
		/// <param name="submission"></param>
		/// <param name="expandNode"></param>
		protected virtual void ProcessSearchContent(XElement root, List<XElement> contextOfUses, XElement componentOf1
		, Submission submission, string expandNode = "")
		{
			foreach (var contextUses in contextOfUses)
			{
				var code = GetXmlSingleNode(contextUses, XMLNodeName.CODE);
				if (code == null)
					continue;
				var codeValue = code.GetAttributeValueInXmlNode(XMLNodeName.CODE);
				var codeSystem = code.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
				// Get the form section code from the name, if the code system is MISSING_FORM_SECTION_NAME
				codeValue = GetFormalSectionCode(codeValue, codeSystem);
				var codeSections = codeValue.Split(EctdConstant.PERIOD_CHAR);
				var module = GetModuleFromXPaths(codeSections);
				if (!Modules.Contains(module))
				{
					continue;
				}
				AddCurrentLevelNodesToSubmission(submission, componentOf1, contextUses, code, codeValue, "", codeSystem);
			}
		}

		private List<DescriptionTitle> BuildMetadataNodeDescriptionTitle(List<List<DescriptionTitle>> metadataDescriptionTitles)
		{
			Dictionary<string, string> descriptionDict = new Dictionary<string, string>();
			List<DescriptionTitle> descriptionTitles = new List<DescriptionTitle>();
			foreach (var metadataDescriptionTitle in metadataDescriptionTitles)
			{
				foreach (var descriptionTitle in metadataDescriptionTitle)
				{
					var findString = EctdConstant.COLON;
					// Text before the first colon is the keyword name and is wrapped in gray
					// markup. Titles are merged per language code with ", ". A language seen for
					// the first time starts from the English text, or failing that the first text,
					// so the languages stay aligned.
					int found = descriptionTitle.Description.IndexOf(findString);
					string existingTitle = descriptionTitle.Description;
					if (found > 0)
					{
						// try to gray it out first
						existingTitle = "<font color='gray'>" + descriptionTitle.Description.Substring(0, found + 1) + "</font>" + descriptionTitle.Description.Substring(found + 1, descriptionTitle.Description.Length - found - 1);
					}
					if (descriptionDict.ContainsKey(descriptionTitle.Code))
					{
						//Add comma delimeter for metadata description title
						descriptionDict[descriptionTitle.Code] += (", " + existingTitle);
					}
					else
					{
						//Uniform lanuage code
						string existDesc = descriptionDict.ContainsKey(EctdConstant.LC_ENGLISH) ? descriptionDict[EctdConstant.LC_ENGLISH] : descriptionDict.FirstOrDefault().Value;
						if (string.IsNullOrEmpty(existDesc))
							existDesc = string.Empty;
						descriptionDict.Add(descriptionTitle.Code, existDesc + ", " + existingTitle);
					}

				}
			}
			// Every entry was built with a leading ", ", which is trimmed here.
			descriptionTitles = descriptionDict.Select(x => { var result = new DescriptionTitle(); result.Code = x.Key; result.Description = x.Value.TrimStart(',', ' '); return result; }).ToList();
			return descriptionTitles;
		}

		protected DescriptionTitle GetKeyReferencesDescriptionTitle(string keyWordCode, string keyWordCodeSystem, Submission submission)
		{
			var application = submission.Dossier as Ectd4Application;
			DescriptionTitle result = new DescriptionTitle();
			if (application == null) return result;
			if (application.KeyReferences == null) return result;
			foreach (var item in application.KeyReferences.Keys)
			{
				// Keys are compared as numbers, so "0010" counts as newer than "0009". The loop
				// stops at the first key newer than the current sequence. Every later match
				// overwrites result, so the last qualifying sequence seen wins. Entries that are
				// empty or "[NULL]" are skipped.
				if (long.Parse(item) > long.Parse(submission.SequenceNumber))
				{
					break;
				}
				var listItem = application.KeyReferences[item];
				var referenceObject = listItem.FirstOrDefault(e => e.DisplayNames.FirstOrDefault()?.KeywordDefinitionCode == keyWordCode && e.DisplayNames.FirstOrDefault()?.KeywordDefinitionCodeSystem == keyWordCodeSystem);
				var display = referenceObject?.DisplayNames.FirstOrDefault();
				if (display == null)
				{
					continue;
				}
				if (referenceObject.DisplayNames.Any(e => string.IsNullOrEmpty(e.Value)) || referenceObject.DisplayNames.Any(e => e.Value == METADATA_NULL_VALUE))
				{
					continue;
				}
				result = display;
			}
			return result;
		}

		protected virtual void ProcessKeyReferences(Submission submission, XDocument xmlDocument)
		{
			var ectd4Submission = submission as Ectd4Submission;

			var root = xmlDocument.Root;
			if (root != null)
			{
				var submissionUnit = root.Descendants().FirstOrDefault(u => String.Compare(u.GetXmlNodeName(), XMLNodeName.SUBMISSIONUNIT) == 0);
				if (submissionUnit == null) return;
				var components = GetXmlNodes(submissionUnit, XMLNodeName.COMPONENT);

				var SequenceNumber = submission.SequenceNumber;
				//if processing group sequence, componentOf1 should be root's sequence
				if (submission is IGroupSubmission && (submission as IGroupSubmission).PrimarySubmission != null)
				{
					SequenceNumber = (submission as IGroupSubmission).PrimarySubmission.SequenceNumber;
				}
				var componentOf1 = submissionUnit.Elements().FirstOrDefault(s => String.Compare(s.GetXmlNodeName(), XMLNodeName.COMPONENTOF1) == 0 &&
					s.Elements().Any(seq => seq.GetXmlNodeName() == XMLNodeName.SEQUENCENUMBER && seq.Attribute(XMLAttributeName.VALUE)?.Value == SequenceNumber));

				var readData = ReadAllKeyWordCodes(componentOf1, submission);
				ectd4Submission.KeyReferences = readData;
			}
		}

		protected virtual void UpdateOrderReferenceObjects(Ectd4ReferenceObject referenceObject)
		{
			if (referenceObject == null) return;
			string ds = referenceObject.KeyReference;
			if (!string.IsNullOrEmpty(ds) && referenceObject.DisplayNames != null && ReferenceObjectSortOrders != null &&
				ReferenceObjectSortOrders.ContainsKey(ds))
			{
				var order = ReferenceObjectSortOrders[ds];
				foreach (var title in referenceObject.DisplayNames)
				{
					title.Order = order;
				}
			}
		}

		protected string ConvertKeywordCode(string code)
		{
			if (string.IsNullOrEmpty(code)) return code;
			return code.Replace(EctdConstant.PERIOD, EctdConstant.UNDER_SCORE);
		}

		private Ectd4Leaf GetLeafContent(EctdApplication dossier, List<string> sequenceNumbers, Ectd4Leaf deletedLeaf)
		{
			foreach (string s in sequenceNumbers)
			{
				//the sequence may not contain all leaf nodes
				if (!dossier.Submissions.ContainsKey(s))
					continue;
				Ectd4Leaf referenceLeaf = null;
				if (deletedLeaf.Operation == "reuse")
					referenceLeaf = GetLeafByDocumentId(dossier.Submissions[s], deletedLeaf.ReferenceDocumentId);
				if (referenceLeaf != null)
					return referenceLeaf;
			}
			return null;
		}

		private Ectd4Leaf GetLeafByDocumentId(Submission submission, string documentId)
		{
			foreach (var contentItem in submission.AllNodeContent.Values.ToList())
			{
				IContent leafItem = contentItem.FirstOrDefault(content => content is Ectd4Leaf && (content as Ectd4Leaf).ReferenceDocumentId == documentId);
				if (leafItem != null)
					return leafItem as Ectd4Leaf;
			}
			return null;
		}

		private IEctdRepository GetEctdRepository(string dossierType)
		{
			return DIContainerAccess.Instance.Resolve<IEctdRepository>(dossierType, new List<object> { DmsAccessUtil.DmsCredential });
		}

		private IEctdManagerBusiness GetEctdManagerBusiness(string regionName, string ectdType)
		{
			var aclEntryDbAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
			var grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDbAccess });
			var region = DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + StringHelper.ToSentenceCase(ectdType) + "Manager", new List<object> { grantedObjectBusiness, CurrentUser });
			return region;
		}

		/// <summary>
		/// There are some file type is like 
		/// register file is as follow:
		/// <keywordDefinition><code code="nn_labelling_type" codeSystem="2.16.840.1.113883.3.989.5.2.2.2.5"/><value> <item code="showrxintxt"><displayName value="Show RX in Labelling"/></item></value></keywordDefinition>
		/// and in other 
		/// nn_labelling_type = nnbranded updated_new
		/// so we need this step to update metadatainfo in region's flow
		/// </summary>
		/// <param name="xmlDocument"></param>
		/// <returns></returns>
		protected virtual List<Metadata> GetUpdateMetadata(XDocument xmlDocument)
		{
			var results = new List<Metadata>();
			try
			{
				var root = xmlDocument.Root;
				var contextOfUses = root.Descendants().Where(n => String.Compare(n.GetXmlNodeName(), XMLNodeName.KEYWORDDEFINITION) == 0
				&& IsKeyWordDefinitionUpdate(n)).ToList();
				if (contextOfUses == null || contextOfUses.Count == 0)
				{
					return results;
				}
				foreach (XElement keyWordDefinition in contextOfUses)
				{
					XElement itemXml = GetXmlSingleNode(GetXmlSingleNode(keyWordDefinition, XMLNodeName.VALUE), XMLNodeName.ITEM);
					var code = GetXmlSingleNode(keyWordDefinition, XMLNodeName.CODE);
					// A keyword definition with no code, or with an empty code, ends the whole
					// scan, not just this item.
					if (code == null)
					{
						return results;
					}
					var value = code.GetAttributeValueInXmlNode(XMLNodeName.CODE);
					var codeSys = code.GetAttributeValueInXmlNode(XMLNodeName.CODESYSTEM);
					if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(codeSys))
					{
						return results;
					}
					List<DescriptionTitle> descriptionList = TemplateNodeIdMapping.GetTemplateDescriptionList(codeSys, value, _languageCode);
					var displayNameXml = GetXmlSingleNode(itemXml, XMLNodeName.DISPLAYNAME);
					var itemCode = METADATA_NULL_VALUE;
					if (displayNameXml != null && displayNameXml.Attributes().Any(a => String.Compare(a.Name.LocalName, XMLAttributeName.VALUE) == 0))
					{
						itemCode = displayNameXml.GetAttributeValueInXmlNode(XMLNodeName.VALUE);
						foreach (var element in descriptionList)
						{
							//Just for compantabile for register all metadata node, such as following metadata node
							//<keywordDefinition>
							//<code code="nn_type" codeSystem="2.16.840.1.113883.3.989.5.2.2.2.5"/>
							//<value><item code="label"><displayName value="Label"/></item></value>
							//</keywordDefinition>
							//<keywordDefinition>
							//<code code="nn_type" codeSystem="2.16.840.1.113883.3.989.5.2.2.2.5"/>
							//<value><item code="letter_health_care_professional"><displayName value="Letter to Health Care Professional"/></item></value>
							//</keywordDefinition>
							string key = element.Description.ToLower();
							// Maps display names to the metadata keys of the region flow. Other
							// names are used lowercased as they are.
							if (key == "issue date")
							{
								key = "issue-date";
							}
							else if (key == "material id")
							{
								key = "material-id";
							}
							else if (key == "product")
							{
								key = "product-name";
							}
							results.Add(new Metadata()
							{
								Name = key,
								Value = itemCode
							});
						}
					}
				}
			}
			catch
			{
			}
			// Removes duplicate name and value pairs while keeping the first occurrence. Any
			// exception above is swallowed, so partial results are returned.
			return results.GroupBy(m => new { m.Name, m.Value }).Select(m => m.First()).ToList();
		}

		private bool IsKeyWordDefinitionUpdate(XElement xElement)
		{
			var displayNameXml = xElement.Descendants().FirstOrDefault(n => String.Compare(n.GetXmlNodeName(), XMLNodeName.DISPLAYNAME) == 0);
			if (displayNameXml == null) return false;
			var updateMode = displayNameXml.GetAttributeValueInXmlNode(EctdConstant.UPDATEMODE);
			if (!(string.IsNullOrEmpty(updateMode)) && updateMode.Equals("R"))
				return true;
			return false;
		}

		protected virtual Ectd4ReferenceObject GetReferenceObject(string keyWordCode, string codeSystem, Submission submission)
		{
			var application = submission.Dossier as Ectd4Application;
			Ectd4ReferenceObject refObj = null;
			if (application == null) return refObj;
			if (application.KeyReferences == null) return refObj;
			//Use dictionary to store , the result is not predicable
			var listSequence = application.KeyReferences.Keys.OrderByDescending(k => long.Parse(k)).ToList();
			var startSequenceIndex = listSequence.IndexOf(submission.SequenceNumber);
			//Node have initialized for metaDataList or not in current Sequence: Sequences may be 1,5,6 need to sort out
			if ((startSequenceIndex < listSequence.Count))
			{
				foreach (var item in listSequence.Skip(startSequenceIndex).Take(listSequence.Count - startSequenceIndex))
				{
					if (item == "-1")
					{
						break;
					}
					var listItem = application.KeyReferences[item];
					refObj = listItem.FirstOrDefault(e => e.DisplayNames.FirstOrDefault()?.KeywordDefinitionCode == keyWordCode && e.DisplayNames.FirstOrDefault()?.KeywordDefinitionCodeSystem == codeSystem);
					if (refObj != null)
					{
						return refObj;
					}
				}
			}
			return refObj;
		}

		#endregion Get Key Word Definition value
	}
}
