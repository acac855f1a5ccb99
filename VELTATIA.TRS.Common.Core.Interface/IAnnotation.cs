/*
 * Read-only annotation data: a rectangle, plus color and thickness as long values.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IAnnotation
	{
		IRectangle Rectangle { get; }
		long Color { get; }
		long Thickness { get; }
	}
}
