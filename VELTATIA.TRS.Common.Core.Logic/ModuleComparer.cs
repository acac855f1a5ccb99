/*
 * Adapts IModule.CompareTo to the non-generic IComparer so that ArrayList sorting can order
 * modules by Number.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class ModuleComparer: IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			IModule xTable = x as IModule;
			IModule yTable = y as IModule;

			// Also rejects null elements, so a list containing a null entry cannot be sorted with
			// this comparer.
			if(xTable == null || yTable == null)
                throw new ArgumentException("Invalid types for icomparer");

			return xTable.CompareTo(yTable);
		}

		#endregion
	}
}
