/*
 * An empty method whose calls are kept only in builds that define DEBUG.
 */
using System.Reflection;
using System.Diagnostics;

namespace VELTATIA.TRS.Common.Utility.Helper
{
	public abstract class Extensionss
	{
		[Conditional("DEBUG")]
		public static void PrintNotImplementedException(MethodBase methodBase)
		{
		}
	}
}
