/*
 * Column names for leaf relations: a key, ProductKey, Type and LinkKey, and a source leaf and a
 * target leaf.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LeafRelationColumn
	{
		public const string LeafRelationKey = "LeafRelationKey";
		public const string ProductKey = "ProductKey";
		public const string Type = "Type";
		public const string LinkKey = "LinkKey";
		public const string SourceLeafKey = "SourceLeafKey";
		public const string TargetLeafKey = "TargetLeafKey";
	}
}
