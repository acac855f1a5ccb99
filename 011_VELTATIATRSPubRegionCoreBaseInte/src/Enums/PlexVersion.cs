namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
	public enum PlexVersion
	{
		/// <summary>
		/// Duplex prints on both sides; DuplexTumble turns the page on its short edge.
		/// </summary>
		Simplex,
		Duplex,
		DuplexTumble
	}
}
