/*
 * Callback signature for an operation on a file given by name.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
	public delegate void NamedFileOperationDelegate(string fileName);
}
