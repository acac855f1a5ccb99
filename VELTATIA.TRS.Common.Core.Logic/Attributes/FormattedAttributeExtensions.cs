using VELTATIA.TRS.Common.Core.Logic.Attributes;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Core.Logic.Attributes
{
	// 定義一個委派（delegate）
	internal delegate object Func1(object arg1);

	internal abstract class FormattedAttributeExtensions
	{
		/// <summary>
		/// Determines whether [has empty formatted attribute] [the specified attributes].
		/// </summary>
		/// <param name="attributes">The attributes.</param>
		/// <param name="getFormat">傳遞元素再去取得Format</param>
		/// <returns>
		///   <c>true</c> if [has empty formatted attribute] [the specified attributes]; otherwise, <c>false</c>.
		/// </returns>
		internal static bool HasEmptyFormattedAttribute(FormattedAttribute[] attributes, Func1 getFormat)
		{
			// Returns true at the first attribute whose format from getFormat is null or empty. An
			// empty array gives false.
			foreach (FormattedAttribute attribute in attributes)
			{
				if (StringHelper.IsNullOrEmpty((string)getFormat(attribute), false))
				{
					return true;
				}
			}

			return false;
		}
	}
}
