/*
 * Wraps a spacing element, turning its after and before attributes into integers and exposing the
 * auto-spacing flags as text. Every accessor goes through the owner's find-or-create with a
 * default. Reading a missing attribute therefore writes it: 0 for the spacing values and on for
 * the auto-spacing flags.
 */
using System;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:spacing
	/// </summary>
    public class WordMLParagraphPropSpacingNode : WordMLNode
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WordMLParagraphPropSpacingNode() { }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>
        /// The tag.
        /// </value>
        public new static string Tag { get { return "spacing"; } }

        const string after = "after", afterAutoSpacing = "after-autospacing", before = "before", beforeAutoSpacing = "before-autospacing";
        /// <summary> After spacing. </summary>
        public int After
        {
            get
            {
                // A missing after attribute is created as "0". A value the helper reports as empty
                // gives 0; otherwise Convert.ToInt32 parses it, and it throws on text such as 12pt
                // or on a number beyond int range.
                string value = _owner.GetAttributeWithName(after, 0, _node).Value;
                if (!StringHelper.IsNullOrEmpty(value, true))
                {
                    return Convert.ToInt32(value);
                }
                else return 0;
            }
            set
            {
                // Writes the number as text, so 240 becomes "240". The default 0 only matters when
                // the attribute did not exist yet.
                _owner.GetAttributeWithName(after, 0, _node).Value = value.ToString();
            }

        }

        /// <summary> Before spacing. </summary>
        public int Before
        {
            get
            {
                // Same parsing as After: a missing before becomes "0", and non-numeric text makes
                // Convert.ToInt32 throw.
                string value = _owner.GetAttributeWithName(before, 0, _node).Value;
                if (!StringHelper.IsNullOrEmpty(value, true))
                {
                    return Convert.ToInt32(value);
                }
                else return 0;
            }
            set
            {
                _owner.GetAttributeWithName(before, 0, _node).Value = value.ToString();
            }
        }

        public string AfterAutoSpacing
        {
            get
            {
                // For example, reading AfterAutoSpacing on a spacing element without that
                // attribute adds after-autospacing="on" and returns on.
                return _owner.GetAttributeWithName(afterAutoSpacing, "on", _node).Value;
            }
            set
            {
                _owner.GetAttributeWithName(afterAutoSpacing, "on", _node).Value = value;
            }
        }

        public string BeforeAutoSpacing
        {
            get
            {
                return _owner.GetAttributeWithName(beforeAutoSpacing, "on", _node).Value;
            }
            set
            {
                _owner.GetAttributeWithName(beforeAutoSpacing, "on", _node).Value = value;
            }
        }

    }
}
