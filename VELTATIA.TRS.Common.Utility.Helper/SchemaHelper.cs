using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using log4net;
using System.Reflection;
namespace VELTATIA.TRS.Common.Utility.Helper
{
	/// <summary>
	/// Provides methods on working with XML schema.
	/// </summary>
	public class SchemaHelper
	{
		#region Field

		/// <summary>
		/// An interface that represents the instruments to work with log4net.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		#region Constructor

		/// <summary>
		/// Creates an instance of <see cref="VELTATIA.TRS.Common.Utility.Helper.SchemaHelper"/>.
		/// </summary>
		public SchemaHelper()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates a <see cref="System.Xml.Schema.XmlSchema"/> object.
		/// 
		/// Note: If this method cannot find the file specified by the schemaFilePath param, it will return Null.
		/// </summary>
		/// <param name="schemaFilePath">The path of the schema file.</param>
		/// <param name="reAssembleAttrList">Whether or not re-assemble the attribute list. <seealso>RepairSchema</seealso></param>
		/// <returns><see cref="System.Xml.Schema.XmlSchema"/></returns>
		public XmlSchema CreateSchema(string schemaFilePath, bool reAssembleAttrList)
		{
			// A missing file yields null rather than an exception, so every path-based overload
			// below passes null on to its schema-based counterpart, which treats null as "nothing
			// found".
			if (File.Exists(schemaFilePath) == false)
				return null;

			XmlSchema schema = null;
			try
			{
				XmlTextReader reader = new XmlTextReader(schemaFilePath);
				// Clearing the resolver stops the reader from fetching external DTDs or entities
				// while the schema is parsed.
				reader.XmlResolver = null;
				// A null validation handler makes XmlSchema.Read throw on schema errors, which the
				// catch below turns into a null result.
				schema = XmlSchema.Read(reader, null);
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled)
					log.Error("CreateSchema eating exception: ", ex);

				// Every parse failure is logged and swallowed, so callers cannot tell a malformed
				// schema from a missing one.
				return null;
			}

			// The schema is only reordered when reAssembleAttrList is true; otherwise it is
			// returned as read.
			return RepairSchema(schema, reAssembleAttrList);
		}

		/// <summary>
		/// Creates a <see cref="System.Xml.Schema.XmlSchema"/> object.
		/// 
		/// Note: If stream cannot read schema file, it will return Null.
		/// </summary>
		/// <param name="stream">The stream of the schema.</param>
		/// <param name="reAssembleAttrList">Whether or not re-assemble the attribute list. <seealso>RepairSchema</seealso></param>
		/// <returns><see cref="System.Xml.Schema.XmlSchema"/></returns>
		public XmlSchema CreateSchema(Stream stream, bool reAssembleAttrList)
		{
			// An unreadable stream is treated like a missing file and returns null instead of
			// throwing.
			if ((stream == null) || (stream.CanRead == false))
				return null;

			XmlSchema schema = null;
			try
			{
				XmlTextReader reader = new XmlTextReader(stream);
				reader.XmlResolver = null;
				schema = XmlSchema.Read(reader, null);
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled)
					log.Error("CreateSchema eating exception: ", ex);

				return null;
			}

			// Same reordering step as the file overload, so both entry points produce the same
			// attribute order.
			return RepairSchema(schema, reAssembleAttrList);
		}

		/// <summary>
		/// Re-sorts the attributes declared within every complex type of the schema, including those of a simple content extension,
		/// so that the optional attributes come first and the required attributes come last.
		/// </summary>
		/// <param name="schema"><see cref="System.Xml.Schema.XmlSchema"/>to repair</param>
		/// <param name="reAssembleAttrList">Whether or not re-sort the attribute lists. If false, the schema is returned unchanged.</param>
		/// <returns>repaired <see cref="System.Xml.Schema.XmlSchema"/>. It is possible to return Null, if the schema is Null.</returns>
		public XmlSchema RepairSchema(XmlSchema schema, bool reAssembleAttrList)
		{
			// Checked first so that a false flag returns even a null schema untouched.
			if (reAssembleAttrList == false)
				return schema;

			if ((schema == null) || (schema.Items == null) || (schema.Items.Count == 0))
				return schema;

			// Only top-level complex types are visited; anonymous types nested inside elements
			// keep their original attribute order.
			var listComplexType = schema.Items.OfType<XmlSchemaComplexType>();
			if (listComplexType == null)
				return schema;

			foreach (XmlSchemaComplexType complexType in listComplexType)
			{
				ReSortAttributes(complexType.Attributes);
				// Attributes of a simple content extension live in a separate collection, so they
				// need their own pass.
				if (complexType.ContentModel is XmlSchemaSimpleContent)
				{
					XmlSchemaSimpleContent simpleContent = complexType.ContentModel as XmlSchemaSimpleContent;
					if (simpleContent.Content is XmlSchemaSimpleContentExtension)
					{
						XmlSchemaSimpleContentExtension simpleExtContent = simpleContent.Content as XmlSchemaSimpleContentExtension;
						ReSortAttributes(simpleExtContent.Attributes);
					}
				}
			}

			return schema;
		}

		/// <summary>
		/// Gets the reader of the specified schema.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <returns>An instance of XmlTextReader.</returns>
		public XmlTextReader GetSchemaReader(XmlSchema schema)
		{
			Stream stream = this.GetSchemaStream(schema);
			return new XmlTextReader(stream);
		}

		/// <summary>
		/// Gets the stream of the specified schema.
		/// </summary>
		/// <param name="schema">An instance of XmlSchema.</param>
		/// <returns>An instance fo MemoryStream.</returns>
		public Stream GetSchemaStream(XmlSchema schema)
		{
			MemoryStream ms = new MemoryStream();
			// Encoding.Default is the machine's ANSI code page, so non-ASCII names may not
			// round-trip through this stream.
			XmlTextWriter xw = new XmlTextWriter(ms, Encoding.Default);
			schema.Write(xw);
			// Rewound so the caller reads from the start of what was just written; the caller owns
			// the stream.
			ms.Seek(0, SeekOrigin.Begin);
			return ms;
		}

		/// <summary>
		/// Query all the attribute names is declared required at the specified complex type element within the specified schema file.
		/// </summary>
		/// <param name="schemaFilePath">The file path of schema.</param>
		/// <param name="complexTypeName">The name of complex type element.</param>
		/// <returns>A string array will be return. If cannot find any result it will return length-zero string array </returns>
		public string[] GetRequiredAttributeNames(string schemaFilePath, string complexTypeName)
		{
			XmlSchema schema = this.CreateSchema(schemaFilePath, false);
			return GetRequiredAttributeNames(schema, complexTypeName);
		}

		/// <summary>
		/// Query all the attribute names is declared required at the specified complex type element within the specified schema file.
		/// This function is the same to the function with the same name, except it takes a XmlSchema as its first paramter.
		/// </summary>
		/// <param name="schema">An instance of XmlSchema.</param>
		/// <param name="complexTypeName">The name of complex type element.</param>
		/// <returns>A string array will be return. If cannot find any result it will return length-zero string array</returns>
		public string[] GetRequiredAttributeNames(XmlSchema schema, string complexTypeName)
		{
			XmlSchemaComplexType complexType = GetComplexType(schema, complexTypeName);	// to get a match complex type element from the specified schema instance
			// An unknown type name and a null schema both give an empty array, never null.
			if (complexType == null)
				return new string[] { };

			var attrNameList = this.GetRequiredAttributeNameList(complexType);	// the list of attribute names are declared required
			// Null here means the type declares no attributes at all; a type with only optional
			// attributes gives an empty sequence instead.
			if (attrNameList == null)
				return new string[] { };

			return attrNameList.ToArray();
		}

		/// <summary>
		/// Gets a XmlSchemaComplexType object by specified complex type element name from schema file.
		/// </summary>
		/// <param name="schemaFilePath">The file path of schema.</param>
		/// <param name="complexTypeName">The name of the complex type element.</param>
		/// <returns>An instance of XmlSchemaComplexType.</returns>
		public XmlSchemaComplexType GetComplexType(string schemaFilePath, string complexTypeName)
		{
			XmlSchema schema = this.CreateSchema(schemaFilePath, false);
			return GetComplexType(schema, complexTypeName);
		}

		/// <summary>
		/// Gets a XmlSchemaComplexType object by specified complex type element name from schema instance.
		/// </summary>
		/// <param name="schema">An instance of XmlSchema.</param>
		/// <param name="complexTypeName">The name of the complex type element.</param>
		/// <returns>An instance of XmlSchemaComplexType.</returns>
		public XmlSchemaComplexType GetComplexType(XmlSchema schema, string complexTypeName)
		{
			if ((schema == null) || (string.IsNullOrEmpty(complexTypeName) == true))
				return null;

			var complexTypeList = this.GetAllComplexTypes(schema);
			if ((complexTypeList == null) || (complexTypeList.Count == 0))
				return null;

			// The name match is ordinal and case-sensitive, and the first match wins if a name
			// appears twice.
			return complexTypeList.FirstOrDefault(complexType => string.Equals(complexType.Name, complexTypeName));
		}

		/// <summary>
		/// The those available within the specified schema that reference the specified complex type element.
		/// </summary>
		/// <param name="schemaFilePath">The file path of schema.</param>
		/// <param name="complexTypeName">The name of the complex type element.</param>
		/// <returns>A names of elements that reference the specified complex type element.</returns>
		public List<string> GetElementNames(string schemaFilePath, string complexTypeName)
		{
			XmlSchema schema = this.CreateSchema(schemaFilePath, false);
			return GetElementNames(schema, complexTypeName);
		}

		/// <summary>
		/// The those available within the specified schema that reference the specified complex type element.
		/// This function is the same to the function with the same name, except it takes a XmlSchema as its first paramter.
		/// </summary>
		/// <param name="schema">The schema instance.</param>
		/// <param name="complexTypeName">The name of the complex type element.</param>
		/// <returns>A names of elements that reference the specified complex type element.</returns>
		public List<string> GetElementNames(XmlSchema schema, string complexTypeName)
		{
			XmlSchemaComplexType complexType = this.GetComplexType(schema, complexTypeName);
			return this.GetElementNames(schema, complexType);
		}

		/// <summary>
		/// Gets the name of the elements those available within the specified schema that reference the specified complex type.
		/// </summary>
		/// <param name="schema">The schema instance.</param>
		/// <param name="referencedComplexType">The complex type.</param>
		/// <returns>The name list of the elements. There is no NULL value in this list.</returns>
		public List<string> GetElementNames(XmlSchema schema, XmlSchemaComplexType referencedComplexType)
		{
			if (referencedComplexType == null)
				return new List<string>();

			string referencedComplexTypeName = referencedComplexType.Name;
			// An anonymous complex type has no name to match against element type names, so it
			// gives no elements.
			if (string.IsNullOrEmpty(referencedComplexTypeName) == true)
				return new List<string>();

			var complexTypeList = this.GetAllComplexTypes(schema);
			return GetElementNames(complexTypeList, referencedComplexTypeName);
		}

		/// <summary>
		/// Query all the elements within the complex type element that are declared with sub complex types..
		/// </summary>
		/// <param name="complexType">An instance of XmlSchemaComplexType.</param>
		/// <returns>A list of elements in this complex type element.</returns>
		public List<XmlSchemaElement> GetReferenceElements(XmlSchemaComplexType complexType)
		{
			List<XmlSchemaElement> list = new List<XmlSchemaElement>();
			if (complexType == null)
				return list;

			// Only a top-level sequence or choice is searched; an all group or a complex content
			// model contributes nothing.
			if (complexType.Particle is XmlSchemaSequence)
				list.AddRange(this.GetReferenceElements(complexType.Particle as XmlSchemaSequence));
			else if (complexType.Particle is XmlSchemaChoice)
				list.AddRange(this.GetReferenceElements(complexType.Particle as XmlSchemaChoice));

			return list;
		}

		/// <summary>
		/// Query all the elements within the specified sequence object.
		/// </summary>
		/// <param name="sequence">The instance of XmlSchemaSequence.</param>
		/// <returns>A list of elements in this sequence.</returns>
		public List<XmlSchemaElement> GetReferenceElements(XmlSchemaSequence sequence)
		{
			List<XmlSchemaElement> list = new List<XmlSchemaElement>();
			if ((sequence == null) || (sequence.Items == null) || (sequence.Items.Count == 0))
				return list;

			// Choices nested directly in the sequence are flattened one level; deeper nesting and
			// nested sequences are not followed.
			var choiceList = sequence.Items.OfType<XmlSchemaChoice>();
			if (choiceList != null)
			{
				foreach (XmlSchemaChoice choice in choiceList)
				{
					list.AddRange(this.GetReferenceElements(choice));
				}
			}

			// Choice elements are added before the sequence's own elements, so the list is not in
			// document order.
			var elementList = sequence.Items.OfType<XmlSchemaElement>();
			if (elementList != null)
				list.AddRange(elementList);

			return list;
		}

		/// <summary>
		/// Query all the elements within the specified choice object.
		/// </summary>
		/// <param name="choice">The instance of XmlSchemaChoice.</param>
		/// <returns>A list of elements in this choice.</returns>
		public List<XmlSchemaElement> GetReferenceElements(XmlSchemaChoice choice)
		{
			List<XmlSchemaElement> list = new List<XmlSchemaElement>();
			if ((choice == null) || (choice.Items == null) || (choice.Items.Count == 0))
				return list;

			var elementList = choice.Items.OfType<XmlSchemaElement>();
			if (elementList != null)
				list.AddRange(elementList);

			return list;
		}

		/// <summary>
		/// Query all the attribute names is declared wiht required within the specified schema file.
		/// </summary>
		/// <param name="schemaFilePath">The file path of schema.</param>
		/// <returns>It will return null if cannot find any match complex type element.</returns>
		public Dictionary<string, List<string>> GetRequiredAttributeNames(string schemaFilePath)
		{
			// Schemas are read without reordering, since only attribute names are needed here.
			XmlSchema schema = this.CreateSchema(schemaFilePath, false);
			return GetRequiredAttributeNames(schema);
		}

		/// <summary>
		/// Query all the attribute names is declared wiht required within the specified schema file and return a dictionary.
		/// This function is the same to the function with the same name, except it takes a XmlSchema as its first paramter.
		/// </summary>
		/// <param name="schema">An instance of XmlSchema.</param>
		/// <returns>It will return null if cannot find any match complex type element.</returns>
		/// 
		/// <example>
		/// The complex type element:
		/// <code>
		///	<xs:complexType name="m4-2-3-1-single-dose-toxicity-trs-heading" mixed="true">
		///		<xs:attribute name="species" type="xxxx-type" use="required" />
		///		<xs:attribute name="route-of-admin" type="xxxx-type" use="required" />
		///	</xs:attribute>
		/// </code>
		/// will transform into a dictionary like:
		/// {Key: m4-2-3-1-single-dose-toxicity-trs-heading | Value: {Array<String>: species, route-of-admin}}
		/// </example>
		public Dictionary<string, List<string>> GetRequiredAttributeNames(XmlSchema schema)
		{
			if (schema == null)
				return null;

			var complexTypeList = this.GetAllComplexTypes(schema);
			// Null, rather than an empty dictionary, signals a schema with no complex types.
			if ((complexTypeList == null) || (complexTypeList.Count == 0))
				return null;

			Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();

			// - key = complex type name
			// - value = attribute name list
			foreach (XmlSchemaComplexType complexType in complexTypeList)
			{
				var attrNameList = this.GetRequiredAttributeNameList(complexType);		// the list of attribute names are declared required
				if (attrNameList == null)
					continue;

				// Only the first type with a given name is kept; a later duplicate is skipped.
				if (dict.ContainsKey(complexType.Name) == false)
				{
					// Types with no required attributes are left out of the dictionary entirely.
					var attrNameArray = attrNameList.ToList();	// cannot create any instance if attribute names don't exist
					if (attrNameArray.Count > 0)
						dict.Add(complexType.Name, attrNameArray);
				}
			}

			return dict;
		}

		/// <summary>
		/// Query all the complex type elements that are available within the specified schema.
		/// </summary>
		/// <param name="schema">An instance of XmlSchema.</param>
		/// <returns>It will return an empty list if cannot find any match complex type element.</returns>
		public List<XmlSchemaComplexType> GetAllComplexTypes(XmlSchema schema)
		{
			List<XmlSchemaComplexType> list = new List<XmlSchemaComplexType>();
			if (schema == null)
				return list;

			foreach (XmlSchemaObject schemaObj in schema.Items)
			{
				if (schemaObj is XmlSchemaComplexType)
				{
					list.Add(schemaObj as XmlSchemaComplexType);
				}
			}

			return list;
		}

		/// <summary>
		/// Gets the imported schemas within the specified schema.
		/// The key is the local path of the imported schema, and the value is the namespace of the imported schema.
		/// </summary>
		/// <param name="baseUri">The base URI of the specified schema.</param>
		/// <param name="schema">The instance of XmlSchema.</param>
		/// <returns>The imported schemas within the specified schema.</returns>
		public Hashtable GetSchemaImports(Uri baseUri, XmlSchema schema)
		{
			var table = new Hashtable();

			if ((baseUri == null) || (schema == null))
				return table;

			foreach (XmlSchemaObject include in schema.Includes)
			{
				if (include is XmlSchemaImport)
				{
					XmlSchemaImport importItem = include as XmlSchemaImport;
					Uri url = new Uri(baseUri, importItem.SchemaLocation);
					// Lower-casing the path makes duplicate imports that differ only in case
					// collapse to one entry.
					string localPath = url.LocalPath.ToLower();
					if (!table.Contains(localPath))
					{
						table.Add(localPath, importItem.Namespace);
					}
				}
			}

			return table;
		}

		/// <summary>
		/// Gets all element names and their related attributes within the specified schema file.
		/// </summary>
		/// <param name="schemaFilePath">The file path of the schema.</param>
		/// <returns>The element names and their related attributes within the specified schema file.</returns>
		public Dictionary<string, List<string>> GetElementNamesAndRequiredAttributes(string schemaFilePath)
		{
			XmlSchema schema = this.CreateSchema(schemaFilePath, false);
			return this.GetElementNamesAndRequiredAttributes(schema);
		}

		/// <summary>
		/// Gets all element names and their related attributes within the specified schema file.
		/// This function is the same to the function with the same name, except it takes a XmlSchema as its first paramter.
		/// </summary>
		/// <param name="schema">An instance of XmlSchema.</param>
		/// <returns>The element names and their related attributes within the specified schema file.</returns>
		public Dictionary<string, List<string>> GetElementNamesAndRequiredAttributes(XmlSchema schema)
		{
			Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
			if (schema == null)
				return dict;

			var attrDict = this.GetRequiredAttributeNames(schema);
			if ((attrDict == null) || (attrDict.Count == 0))
				return dict;

			// Complex types are read once here and reused for every lookup in the loop below.
			var complexTypeList = this.GetAllComplexTypes(schema);

			// - key = element name
			// - value = required attribute name list
			foreach (string refComplexTypeName in attrDict.Keys)
			{
				var elementNameList = this.GetElementNames(complexTypeList, refComplexTypeName);
				if ((elementNameList == null) || (elementNameList.Count == 0))
					continue;

				foreach (string elementName in elementNameList)
				{
					if (string.IsNullOrEmpty(elementName))
						continue;

					// When several types are used by elements of the same name, the first type's
					// list wins.
					if (dict.ContainsKey(elementName))
						continue;

					// The list is shared with attrDict, so changing one element's list changes it
					// for every element of that type.
					dict.Add(elementName, attrDict[refComplexTypeName]);
				}
			}

			return dict;
		}
		
		//function to test whether or not the source template might contain with those categories values
		public bool IsValidCategory(string strCategory, string parentNode)
		{		
			// Categories not listed below are allowed for any parent section.
			switch (strCategory)
			{
				case "species":
					return (
						parentNode == "m4-2-3-1-single-dose-toxicity" ||
						parentNode == "m4-2-3-2-repeat-dose-toxicity" ||
						parentNode == "m4-2-3-4-1-long-term-studies"); 
				case "route-of-admin":
					return (parentNode == "m4-2-3-1-single-dose-toxicity" ||
						parentNode == "m4-2-3-2-repeat-dose-toxicity");
				case "duration":
					return parentNode == "m4-2-3-2-repeat-dose-toxicity";
				case "type-of-control":
					return parentNode == "m5-3-5-1-study-reports-of-controlled-clinical-studies-pertinent-to-the-claimed-indication";
				default:
					return true;
			}
		}

		//a generic function to check the availability of mandatory attributes with each supported 'applicablePeriodAttribute' in ELNEREN
		public List<string> MissingELNERENAttributes(List<string> availAtts, string parentNode)
		{
		    var missingAtts = new List<string>();
			// Each case lists the attributes that section requires; Except returns the ones absent
			// from availAtts, without duplicates.
			switch (parentNode)
			{
				case "m4-2-3-1-single-dose-toxicity":
					missingAtts = new List<string>() { "species", "route-of-admin" };
					return missingAtts.Except(availAtts).ToList();
				case "m4-2-3-2-repeat-dose-toxicity":
					missingAtts = new List<string>() { "species", "route-of-admin", "duration" }; 
					return missingAtts.Except(availAtts).ToList();
				case "m4-2-3-4-1-long-term-studies":
					missingAtts = new List<string>() { "species" };
					return missingAtts.Except(availAtts).ToList();
				case "m5-3-5-1-study-reports-of-controlled-clinical-studies-pertinent-to-the-claimed-indication":
					missingAtts = new List<string>() { "type-of-control" };
					return missingAtts.Except(availAtts).ToList();
				default:
					// An unknown section needs nothing, so an empty list comes back and availAtts
					// is never read.
					return missingAtts;
			}
		}

		//Generate a collection of element and selected attributes in the schema file
		public IDictionary<string, List<string>> GetAllElementsAndAttributes(string schemaFilePath)
		{
			XmlSchema schema = this.CreateSchema(schemaFilePath, false);

			//retrieve all complex types from main schema file
			var complexTypeList = this.GetAllComplexTypes(schema);
			// Returns null for a missing or unreadable file, as CreateSchema does.
			if ((complexTypeList == null) || (complexTypeList.Count == 0))
				return null;

			//create dictionary of complex and attribute names
			Dictionary<string, List<string>> complexTypeAndRequiredAttributes = new Dictionary<string, List<string>>();

			foreach (XmlSchemaComplexType complexType in complexTypeList)
			{
				if (complexType == null)
					continue;

				List<XmlSchemaAttribute> attributeList = complexType.Attributes.OfType<XmlSchemaAttribute>().ToList();
				// This adds the same attributes a second time, so the names are made distinct in
				// the list built below.
				attributeList.AddRange(complexType.Attributes.OfType<XmlSchemaAttribute>().ToList());

				if (complexTypeAndRequiredAttributes.ContainsKey(complexType.Name) == false)
				{
					// Unlike GetRequiredAttributeNames, optional attributes are included too, and
					// simple content extension attributes are not.
					var attrNameArray =
						attributeList.Select(
							attr =>
								!string.IsNullOrEmpty(attr.Name)
									? attr.Name
									: (attr.RefName != null ? attr.RefName.FullName() : string.Empty)).Where(
										attName => !string.IsNullOrEmpty(attName)).Distinct().ToList();	// cannot create any instance if attribute names don't exist

					if (attrNameArray.Count > 0)
					{
						complexTypeAndRequiredAttributes.Add(complexType.Name, attrNameArray);
					}
				}
			}

			//get elements and attributes associations with complex type
			Dictionary<string, List<string>> dictElementAndAttribute = new Dictionary<string, List<string>>();
			foreach (string refComplexTypeName in complexTypeAndRequiredAttributes.Keys)
			{
				var elementNameList = this.GetElementNames(complexTypeList, refComplexTypeName);
				if ((elementNameList == null) || (elementNameList.Count == 0))
					continue;

				foreach (string elementName in elementNameList)
				{
					if (string.IsNullOrEmpty(elementName))
						continue;

					if (dictElementAndAttribute.ContainsKey(elementName))
						continue;

					// The first type seen for an element name decides its attributes; later
					// matches are ignored.
					dictElementAndAttribute.Add(elementName, complexTypeAndRequiredAttributes[refComplexTypeName]);
				}
			}

			return dictElementAndAttribute;
		}

		#endregion

		#region Private Methods

		private void ReSortAttributes(XmlSchemaObjectCollection schemaObjectCol)
		{
			if (schemaObjectCol == null)
				return;

			// Only attribute declarations are moved; attribute group references and anyAttribute
			// keep their place.
			var attrList = schemaObjectCol.OfType<XmlSchemaAttribute>();
			if (attrList == null)
				return;

			List<XmlSchemaAttribute> oldList = new List<XmlSchemaAttribute>();
			foreach (XmlSchemaAttribute attr in attrList)
			{
				if (attr.Use == XmlSchemaUse.Required)
				{
					oldList.Add(attr);
				}
				else
				{
					// Inserting optional attributes at the front reverses their relative order;
					// required ones keep theirs.
					oldList.Insert(0, attr);
				}
			}

			foreach (XmlSchemaAttribute attr in oldList)
			{
				// Each attribute is removed and appended in turn, so after the loop the collection
				// ends with optional ones, then required ones, after any non-attribute items.
				schemaObjectCol.Remove(attr);
				schemaObjectCol.Add(attr);
			}
		}

		private List<string> GetElementNames(List<XmlSchemaComplexType> complexTypeList, string refComplexTypeName)
		{
			if ((complexTypeList == null) || (complexTypeList.Count == 0))
				return new List<string>();

			if (string.IsNullOrEmpty(refComplexTypeName))
				return new List<string>();

			List<XmlSchemaElement> list = new List<XmlSchemaElement>();
			foreach (XmlSchemaComplexType complexType in complexTypeList)
			{
				list.AddRange(this.GetReferenceElements(complexType));
			}

			// The type name comparison here ignores case under the current culture, unlike the
			// ordinal match in GetComplexType.
			var query = list.Where(element => (element.SchemaTypeName != null) && string.IsNullOrEmpty(element.SchemaTypeName.Name) == false && string.Equals(refComplexTypeName, element.SchemaTypeName.Name, StringComparison.CurrentCultureIgnoreCase)).Select(
					element =>  
						(!string.IsNullOrEmpty(element.Name))? element.Name : ((element.RefName != null)? element.RefName.FullName() : string.Empty)
				).Where(
					elementName => string.IsNullOrEmpty(elementName) == false
				).Distinct();

			if (query == null)
				return new List<string>();

			return query.ToList();
		}

		private IEnumerable<string> GetRequiredAttributeNameList(XmlSchemaComplexType complexType)
		{
			if (complexType == null)
				return null;

			// Direct attributes are listed first and extension attributes after them.
			List<XmlSchemaAttribute> attributes = complexType.Attributes.OfType<XmlSchemaAttribute>().ToList();

			if (complexType.ContentModel is XmlSchemaSimpleContent)
			{
				XmlSchemaSimpleContent anXmlSchemaSimpleContent = complexType.ContentModel as XmlSchemaSimpleContent;
				if (anXmlSchemaSimpleContent.Content is XmlSchemaSimpleContentExtension)
				{
					XmlSchemaSimpleContentExtension anXmlSchemaSimpleContentExtension = anXmlSchemaSimpleContent.Content as XmlSchemaSimpleContentExtension;
					attributes.AddRange(anXmlSchemaSimpleContentExtension.Attributes.OfType<XmlSchemaAttribute>().ToList());
				}
			}

			if (attributes.Count > 0)
				return GetRequiredAttributeNameList(attributes);
			else
				return null;
		}

		private IEnumerable<string> GetRequiredAttributeNameList(IEnumerable<XmlSchemaAttribute> attributes)
		{
			// The query is lazy and reads attributes only when enumerated, which is why callers
			// call ToList or ToArray.
			IEnumerable<string> list = attributes.Where(attr => attr.Use == XmlSchemaUse.Required).Select(
					attr =>
						(!string.IsNullOrEmpty(attr.Name) ? attr.Name : ((attr.RefName != null) ? attr.RefName.FullName() : string.Empty))).Where(
				attrName => string.IsNullOrEmpty(attrName) == false);

			return list;
		}

		#endregion
	}
}
