/*
 * Declares chart kinds Pie, Bar and Pivot, valued 0 to 2, inside a nested Enum namespace.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models.Widgets
{
	#region Models Widget

	#region Enum
	namespace Enum
	{
		public enum TypeChart
		{
			Pie,
			Bar,
			Pivot
		}
	}
	#endregion Enum
	#endregion Models Widget
}
