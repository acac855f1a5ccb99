/*
 * Read-only view of a link action: target page or named destination, magnification, zoom and
 * rectangle. Only TargetPath can be set.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IAction
	{
		long TargetPageNumber { get; }
		string NamedDestination { get; }
		IMagnification Magnification { get; }
		long Zoom { get; }
		IRectangle Rectangle { get; }
		ActionType Type { get; } 
		bool IsNamedDestination { get; }
		string TargetPath { get; set; }
	}
}
