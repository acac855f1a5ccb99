/*
 * Holds the column names of an attribute-mapping table as string constants; C# constants are
 * copied into calling assemblies at compile time, so changing a value means rebuilding every
 * caller.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class AttributeMappingColumn
    {
        public const string MapKey = "MapKey";
        public const string MapType = "MapType";
        public const string VELVOVOAttr = "VELVOVOAttr";
        public const string DmsAttr = "DmsAttr";
        public const string DmsAttrType = "DmsAttrType";
        public const string Dms = "Dms";
        public const string Volume = "Volume";
        public const string DocType = "DocType";
        public const string Inherit = "Inherit";
        public const string Label = "Label";
        /// <summary>
        /// The value has a lowercase l after Show, unlike the member name.
        /// </summary>
        public const string ShowLabel = "Showlabel";
        public const string ProductKey = "ProductKey";
        
    }
}
