/*
 * Holds three string properties, name, value and ID, each starting null.
 */
namespace VELTATIA.TRS.Common.Data.Logic
{
	public class MetaDataObjectBase
	{
		public MetaDataObjectBase()
		{
		}
		public string Name{get; set;}
		public string Value{get; set;}
		public string ID{get; set;}
	}
}
