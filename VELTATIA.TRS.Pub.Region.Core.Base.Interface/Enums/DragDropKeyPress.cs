namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
	/// <summary>
	/// Summary description for DragDropKeyPress.
	/// </summary>
    public enum DragDropKeyPress
	{
		/// <summary>
		/// NONE is -1, so CTRL takes the zero value.
		/// </summary>
		NONE = -1,
		CTRL = 0,
		SHIFT = 1
	}
}
