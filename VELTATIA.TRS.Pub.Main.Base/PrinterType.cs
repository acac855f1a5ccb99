namespace VELTATIA.TRS.Pub.Main.Base
{
	/// <summary> 
	/// Printer types
	/// </summary>
	public enum PrinterType
    {
		/// <summary> 
		/// Standard PostScript printer.
		/// </summary>
		StandardPostscript, // PostScript printers.
		/// <summary> 
		/// XRX printer.
		/// </summary>
		XRX,
		/// <summary> 
		/// JDF printer.
		/// </summary>
		JDF,
		/// <summary> 
		/// XPIF printer.
		/// </summary>
		XPIF,
		/// <summary> 
		/// All printer types.
		/// </summary>
		All
    }
}
