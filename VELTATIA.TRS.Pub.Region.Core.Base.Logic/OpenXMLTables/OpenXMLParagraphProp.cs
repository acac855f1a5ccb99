using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLParagraphProp
    {
        public ParagraphProperties Handle = null;
        private ParagraphStyleId _styleId = null;
        private Justification _justification = null;

        public OpenXMLParagraphProp(ParagraphProperties prop)
        {
            Handle = prop;
        }

        /// <summary>
        /// Reading returns null when no ParagraphStyleId exists; setting creates and appends one
        /// when needed.
        /// </summary>
        public string StyleId
        {
            get
            {
                if (_styleId == null)
                {
                    _styleId = Handle.ParagraphStyleId;
                    if (_styleId == null)
                    {
                        return null;
                    }
                }
                return _styleId.Val;
            }
            set
            {
                if (_styleId == null)
                {
                    _styleId = Handle.ParagraphStyleId;
                    if (_styleId == null)
                    {
                        _styleId = new ParagraphStyleId();
                        Handle.Append(_styleId);
                    }
                }
                _styleId.Val = value.ToString();
            }
        }

        /// <summary>
        /// The justification element is looked up from the existing properties; first access
        /// appends a new one only when none exists.
        /// </summary>
        public string Justification
        {
            get
            {
                if (_justification == null)
                {
                    _justification = Handle.Justification;
                    if (_justification == null)
                    {
                        _justification = new Justification();
                        Handle.Append(_justification);
                    }
                }
                return _justification.Val;
            }
            set
            {
                if (_justification == null)
                {
                    _justification = Handle.Justification;
                    if (_justification == null)
                    {
                        _justification = new Justification();
                        Handle.Append(_justification);
                    }
                }
                // Setting a null value throws from ToString.
                _justification.Val = new JustificationValues(value.ToString());
            }
        }

        /// <summary>
        /// Returns true when no Vanish element is present, i.e. when the text is visible; the setter
        /// uses the same sense, so true removes Vanish and false adds it.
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
    }
}
