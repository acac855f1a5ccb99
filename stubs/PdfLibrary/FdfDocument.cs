// Part of the PDF library stand-in (see Library.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using log4net;
using VELTATIA.TRS.Common.PDF.Interface;
using Name = VELTATIA.TRS.Common.PDF.Library.FdfSyntax.Name;
using Reference = VELTATIA.TRS.Common.PDF.Library.FdfSyntax.Reference;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// An FDF file of annotations (/FDF /Annots), opened from FDF bytes or from XFDF text (the
    /// form a web viewer exports), saved as FDF or given back as XFDF. The annotations keep every
    /// entry they have, custom ones (VELVOVO:...) included; an XFDF element or attribute with no
    /// FDF counterpart is kept under its own name and given back as it came.
    /// </summary>
    public class FdfDocument : IFdfDocument2
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string XfdfNamespace = "http://ns.adobe.com/xfdf/";
        private static readonly string[] FlagNames = { "invisible", "hidden", "print", "nozoom", "norotate", "noview", "readonly", "locked", "togglenoview", "lockedcontents" };
        private static readonly string[] SubTypes = { "Text", "Link", "FreeText", "Line", "Square", "Circle", "Polygon", "PolyLine", "Highlight", "Underline", "Squiggly", "StrikeOut", "Stamp", "Caret", "Ink", "Popup", "FileAttachment", "Sound", "Redact" };
        /// <summary> XFDF attributes and the FDF keys whose text they carry as it is. </summary>
        private static readonly Dictionary<string, string> TextAttributes = new Dictionary<string, string>
        {
            { "name", "NM" }, { "title", "T" }, { "subject", "Subj" }, { "date", "M" }, { "creationdate", "CreationDate" },
            { "icon", "Name" }, { "state", "State" }, { "statemodel", "StateModel" }, { "intent", "IT" }, { "justification", "Q" }
        };
        /// <summary> XFDF child elements and the FDF keys whose text they carry. </summary>
        private static readonly Dictionary<string, string> TextElements = new Dictionary<string, string>
        {
            { "contents", "Contents" }, { "defaultappearance", "DA" }, { "defaultstyle", "DS" }
        };

        private Dictionary<int, object> _objects = new Dictionary<int, object>();
        private Dictionary<string, object> _fdf = new Dictionary<string, object>();

        #region Open and save
        /// <summary> Opens XFDF text, or FDF data given as text. </summary>
        public void Open(string fdfData)
        {
            string data = fdfData?.TrimStart('\uFEFF', ' ', '\r', '\n', '\t') ?? string.Empty;
            if (data.StartsWith("<", StringComparison.Ordinal)) OpenXfdf(data);
            else Open(Encoding.Latin1.GetBytes(data));
        }

        public void Open(byte[] fdfData)
        {
            _objects = FdfSyntax.Read(fdfData, out Dictionary<string, object> trailer);
            var catalog = Resolve(trailer.TryGetValue("Root", out object root) ? root : null) as Dictionary<string, object>;
            _fdf = catalog != null && Resolve(catalog.TryGetValue("FDF", out object fdf) ? fdf : null) is Dictionary<string, object> found ? found : new Dictionary<string, object>();
        }

        /// <summary> Writes the annotations as an FDF file (its root is object 1 when the data was XFDF). </summary>
        public void Save(string path)
        {
            var objects = new Dictionary<int, object>(_objects);
            int root = objects.Count == 0 ? 1 : objects.Keys.Max() + 1;
            objects[root] = new Dictionary<string, object> { { "FDF", _fdf } };
            File.WriteAllBytes(path, FdfSyntax.Write(objects, root));
        }

        public void Dispose()
        {
            _objects = new Dictionary<int, object>();
            _fdf = new Dictionary<string, object>();
        }
        #endregion

        #region Annotation entries
        /// <summary> The annotation dictionaries, each with its object number. </summary>
        private IEnumerable<KeyValuePair<int, Dictionary<string, object>>> Annotations
        {
            get
            {
                if (!(Resolve(_fdf.TryGetValue("Annots", out object annots) ? annots : null) is List<object> list)) yield break;
                foreach (object item in list)
                {
                    if (item is Reference reference && Resolve(reference) is Dictionary<string, object> dictionary)
                        yield return new KeyValuePair<int, Dictionary<string, object>>(reference.Number, dictionary);
                    else if (item is Dictionary<string, object> direct)
                        yield return new KeyValuePair<int, Dictionary<string, object>>(0, direct);
                }
            }
        }

        /// <summary>
        /// One dictionary of text values per annotation: its entries by key (no slash), names
        /// without the slash, numbers as invariant text, lists as their items separated by spaces.
        /// </summary>
        public List<Dictionary<string, string>> GetAllDictionary()
        {
            var all = new List<Dictionary<string, string>>();
            foreach (KeyValuePair<int, Dictionary<string, object>> annotation in Annotations)
            {
                var entries = new Dictionary<string, string>();
                foreach (KeyValuePair<string, object> entry in annotation.Value)
                {
                    string text = ToText(Resolve(entry.Value));
                    if (text != null) entries[entry.Key] = text;
                }
                all.Add(entries);
            }
            return all;
        }

        /// <summary>
        /// Puts the values of each dictionary on the annotation whose keyName entry has the same
        /// value (as text entries); a dictionary that matches no annotation is left out.
        /// </summary>
        public void SetAllDictionary(List<Dictionary<string, string>> dictionaries, string keyName)
        {
            var annotations = Annotations.Select(item => item.Value).ToList();
            foreach (Dictionary<string, string> values in dictionaries)
            {
                if (!values.TryGetValue(keyName, out string key)) continue;
                Dictionary<string, object> annotation = annotations.FirstOrDefault(item => item.TryGetValue(keyName, out object value) && ToText(Resolve(value)) == key);
                if (annotation == null)
                {
                    Log.Debug($"No annotation has {keyName} '{key}'; its entries are not set.");
                    continue;
                }
                foreach (KeyValuePair<string, string> entry in values.Where(entry => entry.Key != keyName))
                    annotation[entry.Key] = entry.Value ?? string.Empty;
            }
        }

        private object Resolve(object value)
        {
            for (int depth = 0; value is Reference reference && depth < 32; depth++)
                value = _objects.TryGetValue(reference.Number, out object found) ? found : null;
            return value;
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case null: return null;
                case string text: return text;
                case Name name: return name.Value;
                case double number: return number.ToString(CultureInfo.InvariantCulture);
                case bool flag: return flag ? "true" : "false";
                case List<object> list: return string.Join(" ", list.Select(item => ToText(item) ?? string.Empty));
                default: return null;
            }
        }
        #endregion

        #region XFDF
        /// <summary> The annotations as XFDF; a popup is written inside the annotation it belongs to. </summary>
        public string SaveAsXFDF()
        {
            var document = new XmlDocument();
            XmlElement root = document.CreateElement("xfdf", XfdfNamespace);
            root.SetAttribute("xml:space", "preserve");
            document.AppendChild(root);
            XmlElement annots = document.CreateElement("annots", XfdfNamespace);
            root.AppendChild(annots);
            var all = Annotations.ToList();
            var names = all.Where(item => item.Key != 0).ToDictionary(item => item.Key, item => Text(item.Value, "NM"));
            foreach (KeyValuePair<int, Dictionary<string, object>> annotation in all)
            {
                if (Subtype(annotation.Value) == "Popup" && annotation.Value.ContainsKey("Parent")) continue;
                annots.AppendChild(ToElement(document, annotation.Value, names));
            }
            if (_fdf.TryGetValue("F", out object file) && ToText(Resolve(file)) is string href)
            {
                XmlElement f = document.CreateElement("f", XfdfNamespace);
                f.SetAttribute("href", href);
                root.AppendChild(f);
            }
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + root.OuterXml;
        }

        private XmlElement ToElement(XmlDocument document, Dictionary<string, object> annotation, Dictionary<int, string> names)
        {
            XmlElement element = document.CreateElement(Subtype(annotation).ToLowerInvariant(), XfdfNamespace);
            var raw = new List<string>();
            foreach (KeyValuePair<string, object> entry in annotation)
            {
                object value = Resolve(entry.Value);
                string attribute = TextAttributes.FirstOrDefault(pair => pair.Value == entry.Key).Key;
                string child = TextElements.FirstOrDefault(pair => pair.Value == entry.Key).Key;
                switch (entry.Key)
                {
                    case "Type":
                    case "Subtype":
                    case "Parent":
                    case "P":
                        break;
                    case "Page": element.SetAttribute("page", ToText(value)); break;
                    case "Rect": element.SetAttribute("rect", Joined(value, ",")); break;
                    case "C": element.SetAttribute("color", Color(value)); break;
                    case "IC": element.SetAttribute("interior-color", Color(value)); break;
                    case "CA": element.SetAttribute("opacity", ToText(value)); break;
                    case "F":
                        int flags = (int)(value is double number ? number : 0);
                        element.SetAttribute("flags", string.Join(",", FlagNames.Where((name, bit) => (flags & (1 << bit)) != 0)));
                        break;
                    case "BS":
                        if (value is Dictionary<string, object> border && border.TryGetValue("W", out object width)) element.SetAttribute("width", ToText(Resolve(width)));
                        break;
                    case "Rotate": element.SetAttribute("rotation", ToText(value)); break;
                    case "QuadPoints": element.SetAttribute("coords", Joined(value, ",")); break;
                    case "L": element.SetAttribute("start", Joined(((List<object>)value).Take(2), ",")); element.SetAttribute("end", Joined(((List<object>)value).Skip(2).Take(2), ",")); break;
                    case "LE": element.SetAttribute("head", ToText(((List<object>)value).FirstOrDefault())); element.SetAttribute("tail", ToText(((List<object>)value).Skip(1).FirstOrDefault())); break;
                    case "IRT": if (entry.Value is Reference target && names.TryGetValue(target.Number, out string replyTo)) element.SetAttribute("inreplyto", replyTo); break;
                    case "Vertices": Child(document, element, "vertices", Points(value)); break;
                    case "InkList":
                        XmlElement ink = Child(document, element, "inklist", null);
                        foreach (object gesture in (List<object>)value) Child(document, ink, "gesture", Points(Resolve(gesture)));
                        break;
                    case "RC":
                        XmlElement rich = Child(document, element, "contents-richtext", null);
                        try { rich.InnerXml = ToText(value); } catch (XmlException) { rich.InnerText = ToText(value); }
                        break;
                    case "Popup":
                        if (value is Dictionary<string, object> popup)
                        {
                            XmlElement popupElement = Child(document, element, "popup", null);
                            if (popup.TryGetValue("Open", out object open)) popupElement.SetAttribute("open", Resolve(open) is bool isOpen && isOpen ? "yes" : "no");
                            if (popup.TryGetValue("Rect", out object popupRect)) popupElement.SetAttribute("rect", Joined(Resolve(popupRect), ","));
                            if (popup.TryGetValue("Page", out object popupPage)) popupElement.SetAttribute("page", ToText(Resolve(popupPage)));
                        }
                        break;
                    default:
                        string text = ToText(value);
                        if (text == null) break;
                        if (attribute != null) element.SetAttribute(attribute, text);
                        else if (child != null) Child(document, element, child, text);
                        else if (text.StartsWith("<" + entry.Key, StringComparison.Ordinal)) raw.Add(text);
                        else if (IsXmlName(entry.Key) && !entry.Key.Contains(':')) element.SetAttribute(entry.Key, text);
                        break;
                }
            }
            foreach (string xml in raw)
            {
                try
                {
                    XmlDocumentFragment fragment = document.CreateDocumentFragment();
                    fragment.InnerXml = xml;
                    element.AppendChild(fragment);
                }
                catch (XmlException exception)
                {
                    Log.Debug("An XFDF element kept on an annotation cannot be written back.", exception);
                }
            }
            return element;
        }

        private void OpenXfdf(string xfdf)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xfdf);
            _objects = new Dictionary<int, object>();
            _fdf = new Dictionary<string, object>();
            var annots = new List<object>();
            var names = new Dictionary<string, int>();
            var replies = new List<KeyValuePair<Dictionary<string, object>, string>>();
            IEnumerable<XmlElement> elements = document.DocumentElement.ChildNodes.OfType<XmlElement>()
                .Where(element => element.LocalName == "annots" || element.LocalName == "add" || element.LocalName == "modify")
                .SelectMany(element => element.ChildNodes.OfType<XmlElement>());
            foreach (XmlElement element in elements)
            {
                Dictionary<string, object> annotation = FromElement(element, replies);
                int number = _objects.Count + 1;
                _objects[number] = annotation;
                annots.Add(new Reference(number));
                if (annotation.TryGetValue("NM", out object name) && name is string nm) names[nm] = number;
                if (element.ChildNodes.OfType<XmlElement>().FirstOrDefault(child => child.LocalName == "popup") is XmlElement popupElement)
                {
                    var popup = new Dictionary<string, object> { { "Type", new Name("Annot") }, { "Subtype", new Name("Popup") } };
                    if (popupElement.HasAttribute("rect")) popup["Rect"] = Numbers(popupElement.GetAttribute("rect"));
                    if (popupElement.HasAttribute("open")) popup["Open"] = popupElement.GetAttribute("open") == "yes";
                    popup["Page"] = annotation.TryGetValue("Page", out object page) ? page : 0d;
                    popup["Parent"] = new Reference(number);
                    int popupNumber = _objects.Count + 1;
                    _objects[popupNumber] = popup;
                    annotation["Popup"] = new Reference(popupNumber);
                    annots.Add(new Reference(popupNumber));
                }
            }
            foreach (KeyValuePair<Dictionary<string, object>, string> reply in replies)
            {
                if (names.TryGetValue(reply.Value, out int target)) reply.Key["IRT"] = new Reference(target);
            }
            _fdf["Annots"] = annots;
            if (document.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(element => element.LocalName == "f") is XmlElement f)
                _fdf["F"] = f.GetAttribute("href");
        }

        private static Dictionary<string, object> FromElement(XmlElement element, List<KeyValuePair<Dictionary<string, object>, string>> replies)
        {
            string subtype = SubTypes.FirstOrDefault(name => string.Equals(name, element.LocalName, StringComparison.OrdinalIgnoreCase)) ?? element.LocalName;
            var annotation = new Dictionary<string, object> { { "Type", new Name("Annot") }, { "Subtype", new Name(subtype) } };
            foreach (XmlAttribute attribute in element.Attributes)
            {
                string value = attribute.Value;
                switch (attribute.LocalName)
                {
                    case "page": annotation["Page"] = Number(value); break;
                    case "rect": annotation["Rect"] = Numbers(value); break;
                    case "color": annotation["C"] = Rgb(value); break;
                    case "interior-color": annotation["IC"] = Rgb(value); break;
                    case "opacity": annotation["CA"] = Number(value); break;
                    case "flags":
                        int flags = value.Split(',').Select(name => Array.IndexOf(FlagNames, name.Trim().ToLowerInvariant())).Where(bit => bit >= 0).Sum(bit => 1 << bit);
                        annotation["F"] = (double)flags;
                        break;
                    case "width": annotation["BS"] = new Dictionary<string, object> { { "W", Number(value) } }; break;
                    case "rotation": annotation["Rotate"] = Number(value); break;
                    case "coords": annotation["QuadPoints"] = Numbers(value); break;
                    case "start": annotation["L"] = Numbers(value).Concat(annotation.TryGetValue("L", out object end) ? (List<object>)end : new List<object>()).ToList(); break;
                    case "end": annotation["L"] = (annotation.TryGetValue("L", out object start) ? (List<object>)start : new List<object>()).Concat(Numbers(value)).ToList(); break;
                    case "head": annotation["LE"] = new List<object> { new Name(value), annotation.TryGetValue("LE", out object le) ? ((List<object>)le).Last() : new Name("None") }; break;
                    case "tail": annotation["LE"] = new List<object> { annotation.TryGetValue("LE", out object lh) ? ((List<object>)lh).First() : new Name("None"), new Name(value) }; break;
                    case "inreplyto": replies.Add(new KeyValuePair<Dictionary<string, object>, string>(annotation, value)); break;
                    default:
                        if (attribute.Prefix == "xmlns" || attribute.Name == "xmlns") break;
                        annotation[TextAttributes.TryGetValue(attribute.LocalName, out string key) ? key : attribute.Name] = value;
                        break;
                }
            }
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                switch (child.LocalName)
                {
                    case "popup": break;
                    case "contents-richtext": annotation["RC"] = child.InnerXml; break;
                    case "vertices": annotation["Vertices"] = Numbers(child.InnerText); break;
                    case "inklist":
                        annotation["InkList"] = child.ChildNodes.OfType<XmlElement>().Where(gesture => gesture.LocalName == "gesture").Select(gesture => (object)Numbers(gesture.InnerText)).ToList();
                        break;
                    default:
                        if (TextElements.TryGetValue(child.LocalName, out string key)) annotation[key] = child.InnerText;
                        else annotation[child.LocalName] = child.OuterXml;
                        break;
                }
            }
            return annotation;
        }

        private string Subtype(Dictionary<string, object> annotation)
        {
            return annotation.TryGetValue("Subtype", out object subtype) ? ToText(Resolve(subtype)) : "Text";
        }

        private string Text(Dictionary<string, object> annotation, string key)
        {
            return annotation.TryGetValue(key, out object value) ? ToText(Resolve(value)) : null;
        }

        private string Joined(object value, string separator)
        {
            return value is IEnumerable<object> list ? string.Join(separator, list.Select(item => ToText(Resolve(item)))) : ToText(value);
        }

        /// <summary> XFDF point lists: "x,y;x,y" (or any separators) from a flat number list. </summary>
        private string Points(object value)
        {
            var numbers = ((value as List<object>) ?? new List<object>()).Select(item => ToText(Resolve(item))).ToList();
            return string.Join(";", Enumerable.Range(0, numbers.Count / 2).Select(index => numbers[index * 2] + "," + numbers[index * 2 + 1]));
        }

        private static XmlElement Child(XmlDocument document, XmlElement parent, string name, string text)
        {
            XmlElement child = document.CreateElement(name, XfdfNamespace);
            if (text != null) child.InnerText = text;
            parent.AppendChild(child);
            return child;
        }

        private string Color(object value)
        {
            var rgb = ((value as List<object>) ?? new List<object>()).Select(item => Resolve(item) is double number ? number : 0).ToList();
            if (rgb.Count < 3) return "#000000";
            return "#" + string.Concat(rgb.Take(3).Select(channel => ((int)Math.Round(Math.Max(0, Math.Min(1, channel)) * 255)).ToString("X2", CultureInfo.InvariantCulture)));
        }

        private static List<object> Rgb(string value)
        {
            string hex = value.TrimStart('#');
            if (hex.Length < 6) return new List<object> { 0d, 0d, 0d };
            return Enumerable.Range(0, 3).Select(index => (object)(Convert.ToInt32(hex.Substring(index * 2, 2), 16) / 255.0)).ToList();
        }

        private static double Number(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : 0;
        }

        private static List<object> Numbers(string value)
        {
            return value.Split(new[] { ',', ';', ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(item => (object)Number(item)).ToList();
        }

        private static bool IsXmlName(string name)
        {
            try
            {
                XmlConvert.VerifyName(name);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }
        #endregion
    }
}
