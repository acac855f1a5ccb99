namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Summary description for Escaped.
	/// </summary>
	public interface IEscaped
	{
		/// <summary>
		/// Raw text; EscapedValue is read-only and derived from it.
		/// </summary>
		string Value { get; set; }
		string EscapedValue { get; }
	}
}
