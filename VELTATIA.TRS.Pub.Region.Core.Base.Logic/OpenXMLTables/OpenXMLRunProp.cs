/*
 * Wraps run properties so callers can hide or show text by adding or removing a Vanish element and
 * can read or set the font size. Both look the element up anew on every call and cache nothing, so
 * changes made elsewhere to the same element are seen at once.
 */
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLRunProp
    {
        public RunProperties Handle = null;
        public OpenXMLRunProp(RunProperties runProp)
        {
            Handle = runProp;
        }

        /// <summary>
        /// Same sense as the paragraph version: the getter is true when no Vanish element is
        /// present, and setting true removes it.
        /// </summary>
        public bool Visible
        {
            get
            {
                var vanish = Handle.Descendants<Vanish>().FirstOrDefault();

                return vanish == null;
            }
            set
            {
                var vanish = Handle.Descendants<Vanish>().FirstOrDefault();
                if (value)
                {
                    if (vanish != null)
                    {
                        Handle.RemoveChild(vanish);
                    }
                }
                else
                {
                    if (vanish == null)
                    {
                        Handle.Append(new Vanish());
                    }
                }
            }

        }

        public string Size
        {
            // Gives "" when no FontSize element exists or it has no value. In WordprocessingML sz
            // counts half-points, so "24" means 12 pt.
            get { return Handle.Descendants<FontSize>().FirstOrDefault()?.Val?.Value ?? ""; }
            set
            {
                var fontSize = Handle.Descendants<FontSize>().FirstOrDefault();
                // A new FontSize is appended with its value already set; an existing one is
                // updated in place, so repeated sets never add duplicates.
                if (fontSize == null)
                {
                    fontSize = new FontSize();
                    fontSize.Val = new DocumentFormat.OpenXml.StringValue(value);
                    Handle.Append(fontSize);
                }
                else
                    fontSize.Val.Value = value;
            }
        }
    }
}
