namespace VELTATIA.TRS.Pub.Main.Base
{
	/// <summary> 
	/// Modes for opening a link
	/// </summary>
	public enum LinkOpenMode
    {
		/// <summary> 
		/// Split view mode.
		/// </summary>
		SplitView, // To openup in a split view pane
		/// <summary> 
		/// Same view tab mode.
		/// </summary>
		SameViewTab, // To open up a new tab in the same view
		/// <summary> 
		/// New view tab mode.
		/// </summary>
		NewViewTab, // To open up in a new tab in a new view
		/// <summary> 
		/// Link property mode.
		/// </summary>
		LinkProperty // To read the value from a property
    }
}
