/*
 * Defines login outcomes, a file-type filter and combinable link-opening flags.
 */
using System;

namespace VELTATIA.TRS.Common.Core.Logic.Enums
{
	public enum LoginResult
	{
		Success = 0,
		Fail = 1,
		AccountDeactive = 2,
	}

	public enum TypeFilter
	{
		All,
		PDFOnly,
	}

	/// <summary>
	/// Each value is a distinct bit, so options combine by bitwise OR.
	/// </summary>
	[Flags]
	public enum LinkOpenAttr
	{
		UserPref = 0x0001,
		LinkExisting = 0x0002,
		AcroExisting = 0x0004,
		ControlPressed = 0x0008,
		AlwaysNew = 0x0010,
		AlwaysExisting = 0x0020,
	}
}
