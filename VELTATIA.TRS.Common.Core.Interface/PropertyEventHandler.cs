/*
 * Event handler signature that carries IPropertyEventArgs in place of EventArgs.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
	public delegate void PropertyEventHandler(object sender, IPropertyEventArgs e);
}
