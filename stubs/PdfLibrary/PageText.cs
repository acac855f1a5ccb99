// Part of the PDF library stand-in (see Library.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// Reads the text a page shows: follows the content's text state and matrices, decodes the
    /// strings through the fonts' ToUnicode maps (else as single bytes) and keeps the glyphs whose
    /// origin lies in a rectangle. Forms and Type3 glyph procedures are not entered.
    /// </summary>
    internal class PageText
    {
        private readonly PdfPage _page;
        private readonly Dictionary<string, Dictionary<int, string>> _maps = new Dictionary<string, Dictionary<int, string>>();

        public PageText(PdfPage page)
        {
            _page = page;
        }

        /// <summary> The text in the rectangle (points), with its place and the fill colour it is shown in. </summary>
        public PdfText Read(PdfRectangle rect)
        {
            var text = new StringBuilder();
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            int color = 0;
            double lastY = double.NaN, lastEnd = double.NaN;
            Walk(rect, (glyph, origin, end, size, fill) =>
            {
                if (text.Length == 0) color = fill;
                else if ((Math.Abs(origin.Y - lastY) > size / 2 || Math.Abs(origin.X - lastEnd) > size * 0.25) && text[text.Length - 1] != ' ' && glyph != " ")
                    text.Append(' ');
                text.Append(glyph);
                minX = Math.Min(minX, Math.Min(origin.X, end));
                minY = Math.Min(minY, origin.Y);
                maxX = Math.Max(maxX, Math.Max(origin.X, end));
                maxY = Math.Max(maxY, origin.Y + size);
                lastY = origin.Y;
                lastEnd = end;
            }, null);
            if (text.Length == 0) return new PdfText();
            return new PdfText(text.ToString().Trim(), Annotation.Fixed(minX), Annotation.Fixed(minY), Annotation.Fixed(maxX - minX), Annotation.Fixed(maxY - minY), color);
        }

        /// <summary>
        /// Rewrites the page content: each text-showing operator whose glyphs start in the
        /// rectangle is given to replace (the operator, its displacement in thousandths of the
        /// text size, the colour operator in force) for the content to write in its place.
        /// </summary>
        public void Rewrite(PdfRectangle rect, Func<COperator, double, string, string> replace)
        {
            var content = new StringBuilder();
            Walk(rect, null, (op, inside, displacement, fillOperator) =>
                content.Append(inside ? replace(op, displacement, fillOperator) : Content(op)).Append('\n'));
            _page.Contents.ReplaceContent(ContentReader.ReadContent(Encoding.Latin1.GetBytes(content.ToString())));
        }

        /// <summary>
        /// Takes out the text shown in the rectangle; each operator is replaced by the move it
        /// made, so the text after it stays in place.
        /// </summary>
        public void Remove(PdfRectangle rect)
        {
            Rewrite(rect, (op, displacement, fill) =>
            {
                string move = "[" + (-displacement).ToString("0.###", CultureInfo.InvariantCulture) + "] TJ";
                switch (op.Name)
                {
                    case "'": return "T* " + move;
                    case "\"": return Number(op.Operands[0]).ToString(CultureInfo.InvariantCulture) + " Tw " + Number(op.Operands[1]).ToString(CultureInfo.InvariantCulture) + " Tc T* " + move;
                    default: return move;
                }
            });
        }

        /// <summary> Shows the text in the rectangle in the colour (COLORREF), the colour before it coming back after. </summary>
        public void Recolour(PdfRectangle rect, int color)
        {
            string rgb = string.Join(" ", new[] { color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF }.Select(channel => (channel / 255.0).ToString("0.###", CultureInfo.InvariantCulture)));
            Rewrite(rect, (op, displacement, fill) => rgb + " rg\n" + Content(op) + "\n" + fill);
        }

        internal static string Content(COperator op)
        {
            var single = new CSequence();
            single.Add(op);
            return Encoding.Latin1.GetString(single.ToContent()).Trim();
        }

        /// <summary>
        /// Follows the text state through the content: glyph gets each glyph that starts in the
        /// rectangle (text, origin, end of its advance, size, fill colour); shown gets every
        /// operator with whether it showed glyphs there, its displacement in thousandths of the
        /// text size and the fill colour operator in force.
        /// </summary>
        private void Walk(PdfRectangle rect, Action<string, XPoint, double, double, int> glyph, Action<COperator, bool, double, string> shown)
        {
            var stack = new Stack<(XMatrix ctm, int fill, string fillOperator)>();
            XMatrix ctm = XMatrix.Identity, tm = XMatrix.Identity, tlm = XMatrix.Identity;
            double fontSize = 12, leading = 0, charSpacing = 0, wordSpacing = 0, scale = 1, rise = 0;
            string font = null, fillOperator = "0 g";
            int fill = 0;
            bool inside = false;

            void Move(double advance)
            {
                tm = new XMatrix(1, 0, 0, 1, advance, 0) * tm;
            }

            void Show(string value)
            {
                bool twoByte = IsTwoByte(font);
                var map = Map(font);
                for (int index = 0; index < value.Length; index += twoByte ? 2 : 1)
                {
                    int code = twoByte && index + 1 < value.Length ? (value[index] << 8) | value[index + 1] : value[index];
                    string text = map != null && map.TryGetValue(code, out string mapped) ? mapped : twoByte ? string.Empty : ((char)code).ToString();
                    double width = GlyphWidth(font, code) * fontSize;
                    XMatrix render = new XMatrix(1, 0, 0, 1, 0, rise) * tm * ctm;
                    XPoint origin = render.Transform(new XPoint(0, 0));
                    if (origin.X >= rect.X1 - 0.5 && origin.X <= rect.X2 + 0.5 && origin.Y >= rect.Y1 - 0.5 && origin.Y <= rect.Y2 + 0.5 && text.Length > 0)
                    {
                        inside = true;
                        glyph?.Invoke(text, origin, render.Transform(new XPoint(width, 0)).X, Math.Abs(fontSize), fill);
                    }
                    Move((width + charSpacing + (!twoByte && code == 32 ? wordSpacing : 0)) * scale);
                }
            }

            foreach (COperator op in Operators(ContentReader.ReadContent(_page)))
            {
                double N(int index) => Number(op.Operands[index]);
                inside = false;
                XMatrix before = tm;
                switch (op.Name)
                {
                    case "q": stack.Push((ctm, fill, fillOperator)); break;
                    case "Q": if (stack.Count > 0) (ctm, fill, fillOperator) = stack.Pop(); break;
                    case "cm": ctm = new XMatrix(N(0), N(1), N(2), N(3), N(4), N(5)) * ctm; break;
                    case "BT": tm = tlm = XMatrix.Identity; break;
                    case "Tf": font = (op.Operands[0] as CName)?.Name; fontSize = N(1); break;
                    case "TL": leading = N(0); break;
                    case "Tc": charSpacing = N(0); break;
                    case "Tw": wordSpacing = N(0); break;
                    case "Tz": scale = N(0) / 100; break;
                    case "Ts": rise = N(0); break;
                    case "Td": tm = tlm = new XMatrix(1, 0, 0, 1, N(0), N(1)) * tlm; break;
                    case "TD": leading = -N(1); tm = tlm = new XMatrix(1, 0, 0, 1, N(0), N(1)) * tlm; break;
                    case "Tm": tm = tlm = new XMatrix(N(0), N(1), N(2), N(3), N(4), N(5)); break;
                    case "T*": tm = tlm = new XMatrix(1, 0, 0, 1, 0, -leading) * tlm; break;
                    case "Tj": Show(Str(op.Operands[0])); break;
                    case "'": tm = tlm = new XMatrix(1, 0, 0, 1, 0, -leading) * tlm; before = tm; Show(Str(op.Operands[0])); break;
                    case "\"": wordSpacing = N(0); charSpacing = N(1); tm = tlm = new XMatrix(1, 0, 0, 1, 0, -leading) * tlm; before = tm; Show(Str(op.Operands[2])); break;
                    case "TJ":
                        foreach (CObject item in (CSequence)op.Operands[0])
                        {
                            if (item is CString part) Show(part.Value);
                            else Move(-Number(item) / 1000 * fontSize * scale);
                        }
                        break;
                    case "g": fill = Gray(N(0)); fillOperator = Content(op); break;
                    case "rg": fill = Rgb(N(0), N(1), N(2)); fillOperator = Content(op); break;
                    case "k": fill = Rgb((1 - N(0)) * (1 - N(3)), (1 - N(1)) * (1 - N(3)), (1 - N(2)) * (1 - N(3))); fillOperator = Content(op); break;
                    case "sc":
                    case "scn":
                    case "cs": fillOperator = Content(op); break;
                }
                // The displacement in text space (tm's own x axis) in thousandths of the text size,
                // as a TJ number moves: -n / 1000 * size * scale.
                double moved = before.M11 != 0 || before.M12 != 0
                    ? ((tm.OffsetX - before.OffsetX) * before.M11 + (tm.OffsetY - before.OffsetY) * before.M12) / (before.M11 * before.M11 + before.M12 * before.M12)
                    : 0;
                double unit = fontSize * scale;
                shown?.Invoke(op, inside, unit == 0 ? 0 : moved / unit * 1000, fillOperator);
            }
        }

        private static IEnumerable<COperator> Operators(CSequence sequence)
        {
            foreach (CObject item in sequence)
            {
                if (item is COperator op) yield return op;
                else if (item is CSequence inner && !(item is CArray))
                    foreach (COperator nested in Operators(inner)) yield return nested;
            }
        }

        private static double Number(CObject item)
        {
            return item is CInteger integer ? integer.Value : item is CReal real ? real.Value : 0;
        }

        private static string Str(CObject item)
        {
            return (item as CString)?.Value ?? string.Empty;
        }

        private static int Gray(double value)
        {
            return Rgb(value, value, value);
        }

        private static int Rgb(double red, double green, double blue)
        {
            int Channel(double value) => (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
            return Channel(red) | (Channel(green) << 8) | (Channel(blue) << 16);
        }

        private PdfDictionary Font(string name)
        {
            return name == null ? null : _page.Resources?.Elements.GetDictionary("/Font")?.Elements.GetDictionary(name);
        }

        private bool IsTwoByte(string name)
        {
            return Font(name)?.Elements.GetName("/Subtype") == "/Type0";
        }

        /// <summary> The advance of a glyph in text space units (thousandths of the font size). </summary>
        private double GlyphWidth(string name, int code)
        {
            PdfDictionary font = Font(name);
            if (font == null) return 0.5;
            PdfArray widths = font.Elements.GetArray("/Widths");
            if (widths != null)
            {
                int index = code - font.Elements.GetInteger("/FirstChar");
                return index >= 0 && index < widths.Elements.Count ? CosObject.ToDouble(CosObject.Resolve(widths.Elements[index])) / 1000 : 0.5;
            }
            PdfDictionary descendant = CosObject.Resolve(font.Elements.GetArray("/DescendantFonts")?.Elements[0]) as PdfDictionary;
            PdfArray w = descendant?.Elements.GetArray("/W");
            for (int index = 0; w != null && index + 1 < w.Elements.Count;)
            {
                int first = (int)CosObject.ToDouble(CosObject.Resolve(w.Elements[index]));
                if (CosObject.Resolve(w.Elements[index + 1]) is PdfArray list)
                {
                    if (code >= first && code < first + list.Elements.Count) return CosObject.ToDouble(CosObject.Resolve(list.Elements[code - first])) / 1000;
                    index += 2;
                }
                else
                {
                    int last = (int)CosObject.ToDouble(CosObject.Resolve(w.Elements[index + 1]));
                    if (code >= first && code <= last && index + 2 < w.Elements.Count) return CosObject.ToDouble(CosObject.Resolve(w.Elements[index + 2])) / 1000;
                    index += 3;
                }
            }
            return descendant != null && descendant.Elements.ContainsKey("/DW") ? descendant.Elements.GetReal("/DW") / 1000 : descendant != null ? 1 : 0.5;
        }

        /// <summary> The code to text map of the font's ToUnicode CMap (bfchar and bfrange), or null. </summary>
        private Dictionary<int, string> Map(string name)
        {
            if (name == null) return null;
            if (_maps.TryGetValue(name, out var cached)) return cached;
            Dictionary<int, string> map = null;
            PdfDictionary cmap = Font(name)?.Elements.GetDictionary("/ToUnicode");
            if (cmap?.Stream != null)
            {
                map = new Dictionary<int, string>();
                string source = Encoding.ASCII.GetString(cmap.Stream.UnfilteredValue);
                foreach (Match block in Regex.Matches(source, @"beginbfchar(.*?)endbfchar", RegexOptions.Singleline))
                    foreach (Match pair in Regex.Matches(block.Groups[1].Value, @"<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]*)>"))
                        map[Hex(pair.Groups[1].Value)] = Utf16(pair.Groups[2].Value);
                foreach (Match block in Regex.Matches(source, @"beginbfrange(.*?)endbfrange", RegexOptions.Singleline))
                {
                    foreach (Match range in Regex.Matches(block.Groups[1].Value, @"<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]+)>\s*(<([0-9A-Fa-f]+)>|\[([^\]]*)\])"))
                    {
                        int low = Hex(range.Groups[1].Value), high = Hex(range.Groups[2].Value);
                        if (range.Groups[4].Success)
                        {
                            int start = Hex(range.Groups[4].Value);
                            for (int code = low; code <= high && code - low < 65536; code++) map[code] = char.ConvertFromUtf32(Math.Min(start + code - low, 0x10FFFF));
                        }
                        else
                        {
                            var targets = Regex.Matches(range.Groups[5].Value, @"<([0-9A-Fa-f]*)>").Cast<Match>().ToList();
                            for (int code = low; code <= high && code - low < targets.Count; code++) map[code] = Utf16(targets[code - low].Groups[1].Value);
                        }
                    }
                }
            }
            _maps[name] = map;
            return map;
        }

        private static int Hex(string value)
        {
            return int.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        private static string Utf16(string hex)
        {
            var units = new StringBuilder();
            for (int index = 0; index + 3 < hex.Length; index += 4) units.Append((char)Hex(hex.Substring(index, 4)));
            if (hex.Length == 2) units.Append((char)Hex(hex));
            return units.ToString();
        }
    }
}
