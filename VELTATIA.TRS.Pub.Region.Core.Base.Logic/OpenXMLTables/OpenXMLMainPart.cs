/*
 * Wraps a Word document's main part and builds cached views on first read. These are the tables
 * and section properties under the body, and a map from lowercase style names and aliases to style
 * ids. It also offers helpers to append a paragraph and to find a style by id. The constructor
 * takes the body once, and the caches are never refreshed, so later changes made through the raw
 * part are not reflected. WordXmlProcessor is created from an injected factory and is used here
 * only to supply the namespace for alias attributes.
 */
using System;
using System.Collections;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLMainPart
    {
        public MainDocumentPart Handle = null;

        private OpenXmlElement _bodyElement = null;

        private OpenXMLTable[] _tables = null;

        private WordXmlProcessor _wordXmlProcessor;

        /// <summary>
        /// Unity fills this factory by property injection. The WordXmlProcessor getter calls it
        /// once and caches the result, and returns null while no factory is set.
        /// </summary>
        [Dependency]
        public Func<WordXmlProcessor> GetWordXmlProcessor { get; set; }

        protected WordXmlProcessor WordXmlProcessor
        {
            get
            {
                if (_wordXmlProcessor == null && GetWordXmlProcessor != null)
                    _wordXmlProcessor = GetWordXmlProcessor();
                return _wordXmlProcessor;
            }
        }

        private StyleDefinitionsPart _stylePart = null;

        /// <summary>
        /// Maps a lowercase style name or alias to a style id string, for lookups by display name
        /// rather than by id.
        /// </summary>
        private Hashtable _styleIdList = null;

       

        public Hashtable StyleIdList
        {
            get
            {
                // Built once. Styles with no id, or with no name and no alias, add nothing. The
                // first style that claims a lowercased name keeps it; for example, if two styles
                // both resolve to "heading 1", the key maps to the earlier style's id.
                if (_styleIdList == null)
                {
                    _styleIdList = new Hashtable();
                    if (_stylePart == null)
                        _stylePart = Handle.StyleDefinitionsPart;
                    foreach (var style in _stylePart.RootElement.Descendants<Style>())
                    {
                        var styleId = style.StyleId;
                        if (styleId == null)
                        {
                            continue;
                        }
                        var aliaseList = new ArrayList();
                        var styleName = style.StyleName;
                        if (styleName != null)
                        {
                            var val = styleName.Val;
                            if (val != null)
                            {
                                aliaseList.Add(val.Value.ToLower());
                            }
                        }
                        var aliases = style.Aliases;
                        if (aliases != null && aliases.Count() > 0)
                        {
                            foreach (var aliase in aliases)
                            {
                                var attr = aliase.GetAttribute("val",
                                                               WordXmlProcessor.OpenXml2007Namespace);
                                aliaseList.Add(attr.Value.ToLower());
                            }
                        }
                        if (aliaseList.Count == 0)
                        {
                            continue;
                        }
                        foreach (var item in aliaseList)
                        {
                            if (!_styleIdList.ContainsKey(item))
                                _styleIdList.Add(item, styleId.Value);
                        }
                    }
                }
                return _styleIdList;
            }
        }

        public OpenXMLTable[] Tables
        {
            get
            {
                if (_tables == null)
                {
                    // Descendants also yields tables nested inside cells, in document order, and
                    // each one is wrapped once.
                    _tables = _bodyElement.Descendants<Table>().Select(t => new OpenXMLTable(t)).ToArray();
                }
                return _tables;
            }
        }

        private OpenXMLSectionProp[] _sectionPropertiesList = null;
        public OpenXMLSectionProp[] SectionPropertiesList
        {
            get
            {
                if (_sectionPropertiesList == null)
                {
                    // Includes every sectPr below the body in document order: those held in
                    // paragraph properties and the final body-level one.
                    _sectionPropertiesList = _bodyElement.Descendants<SectionProperties>()
                        .Select(spr => new OpenXMLSectionProp(spr)).ToArray();
                }
                return _sectionPropertiesList;
            }
        }
        public OpenXMLMainPart(MainDocumentPart mainPart)
        {
            Handle = mainPart;
            // The body is taken by position as the root's first child element, not looked up by
            // type.
            _bodyElement = mainPart.RootElement.ChildElements[0];
        }

        public OpenXMLParagraph AddParagraph(Paragraph newParagraph)
        {
            _bodyElement.Append(newParagraph);

            // LastChild is the paragraph just appended, so the wrapper points at the live element
            // inside the body.
            return new OpenXMLParagraph(_bodyElement.LastChild as Paragraph);
        }

        public OpenXMLStyle GetStyleById(string styleId)
        {
            // Searches only direct children of Styles and compares ids exactly with case, unlike
            // StyleIdList, which keys by lowercase name. Returns null when no style matches.
            var style = Handle.StyleDefinitionsPart.Styles.OfType<Style>().FirstOrDefault(s => s.StyleId.Value == styleId);
            if (style == null) return null;

            return new OpenXMLStyle(style);
        }
    }
}
