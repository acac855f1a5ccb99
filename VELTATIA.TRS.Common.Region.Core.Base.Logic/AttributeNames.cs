namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
	/// <summary>
	/// Summary description for AttributeNames.
	/// </summary>
	public class AttributeNames : VELTATIA.TRS.Common.Core.Logic.AttributeNames
	{
		/// <summary>
		/// Declares no members of its own; all come from the base class.
		/// </summary>
		public AttributeNames()
		{
		}

    }

}
