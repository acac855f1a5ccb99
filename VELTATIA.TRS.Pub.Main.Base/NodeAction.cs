namespace VELTATIA.TRS.Pub.Main.Base
{
	/// <summary> 
	/// Actions on a node
	/// </summary>
	public enum NodeAction
    {
		///<summary>
		/// No action
		/// </summary>
		None, 

		/// <summary>
		/// Move action
		/// </summary>
		Move, 

		/// <summary>
		/// Change order action
		/// </summary>
		ChangeOrder
    }
}
