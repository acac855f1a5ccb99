namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
	public enum PlexVersion
	{
		/// <summary>
		/// Duplex prints on both sides; DuplexTumble turns the page on its short edge.
		/// </summary>
		Simplex,
		Duplex,
		DuplexTumble,
		/// <summary>
		/// The job tickets' names: long edge (JDF flip Y) is Duplex, short edge (JDF flip X) is DuplexTumble.
		/// </summary>
		DuplexLong = Duplex,
		DuplexShort = DuplexTumble,
		DuplexMirrorXFlipped = Duplex,
		DuplexMirrorYFlipped = DuplexTumble
	}
}
