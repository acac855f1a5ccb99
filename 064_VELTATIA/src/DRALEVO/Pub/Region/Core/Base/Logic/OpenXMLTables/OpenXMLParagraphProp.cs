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
        /// Reading creates and appends an empty ParagraphStyleId when none exists, so a getter call
        /// alters the document.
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
                        _styleId = new ParagraphStyleId();
                        Handle.Append(_styleId);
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
        /// The justification element is never looked up from the existing properties; first access
        /// always appends a new one, which can leave two when one already existed.
        /// </summary>
        public string Justification
        {
            get
            {
                if (_justification == null)
                {
                    _justification = new Justification();
                    Handle.Append(_justification);
                }
                return _justification.Val;
            }
            set
            {
                if (_justification == null)
                {
                    _justification = new Justification();
                    Handle.Append(_justification);
                }
                // Setting a null value throws from ToString.
                _justification.Val = new JustificationValues(value.ToString());
            }
        }

        /// <summary>
        /// Returns true when a Vanish element is present, i.e. when the text is hidden; the setter
        /// uses the opposite sense, so true removes Vanish and false adds it.
        /// </summary>
        public bool Visible
        {
            get
            {
                var vanish = Handle.Descendants<Vanish>().FirstOrDefault();

                return vanish != null;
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
