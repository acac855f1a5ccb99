/*
 * Signature for a long operation that reports to a progress monitor and returns a result.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
	public delegate object LongOperationDelegate(IProgressMonitor monitor);
}
