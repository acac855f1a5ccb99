/*
 * Sorts objects by name, ignoring letter case.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
	/// <summary>
	/// Summary description for ConfigObjectComparer.
	/// </summary>
	public class ConfigObjectComparer : IComparer
	{
		#region Data Members
		private IComparer _internalComparer = new CaseInsensitiveComparer();
		#endregion

		#region Constructor
		public ConfigObjectComparer()
		{
		}
		#endregion
		#region Comparer Members

		/// <summary>
		/// Two IConfig values are compared by ValueName. Any other pair, including a mix, is
		/// compared by ToString(). With the culture's case-insensitive rules, "Alpha" and "ALPHA"
		/// give 0.
		/// </summary>
		public int Compare(Object x, Object y)
		{
			if(x is IConfig && y is IConfig)
			{
				return _internalComparer.Compare(((IConfig)x).ValueName,((IConfig)y).ValueName);
			}
			else
			{
				return _internalComparer.Compare(x.ToString(),y.ToString());
			}
		}
		#endregion
	}
}
