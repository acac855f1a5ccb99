/*
 * Wraps a left margin element, with its w and type attributes exposed as Width and Type.
 */
using System.Xml;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
    /// w:left.
	/// </summary>
    public class WordMLTableMarginLeftNode : WordMLNode
    {
        const string type = "type";
        const string width = "w";
        const string typeString = "dxa";
        #region Constructors

        public WordMLTableMarginLeftNode() { }

		#endregion

		#region Public Method

		#endregion

		#region Public properties

        public new static string Tag { get { return "left"; } }

        public string Type
        {
            get 
            {
                XmlAttribute attrib = _owner.GetAttributeWithName(type, _node);
                // An empty or missing type is filled with dxa, so reading Type writes the
                // attribute.
                if (StringHelper.IsNullOrEmpty(attrib.Value, true))
                {
                    attrib.Value = typeString;
                } 
                return attrib.Value; 
            }

            set 
            {
                XmlAttribute attrib = _owner.GetAttributeWithName(type, _node);
                attrib.Value = value; 
            }
        }

        public string Width 
        {
            get
            {
                XmlAttribute attrib = _owner.GetAttributeWithName(width, _node);
                return attrib.Value; 
            } 
            
            set 
            {
                XmlAttribute attrib = _owner.GetAttributeWithName(width, _node);
                attrib.Value = value;
                // Setting a width always resets the unit. For example, Width = "108" leaves
                // w="108" and type="dxa", replacing any other type.
                Type = typeString;
            }
        }
		#endregion
	}
}
