namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
	using System;
	using System.Collections;

	using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

	/// <summary>
	/// Compares logical items by their string representation.
	/// </summary>
	public class LogicalItemComparer : IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			return string.CompareOrdinal(x.ToString(),y.ToString());
		}

		#endregion
	}

	/// <summary>
	/// 通过反射进行原子属性值比较的 IComparer 实现。
	/// 用于 LogicalItemCollection.Sort(string) 和 LogicalItemCollection.Sort(string, string)。
	/// </summary>
	public class LogicalItemReflectiveComparer : IComparer
	{
		#region Fields

		private System.Reflection.PropertyInfo _property = null;
		private System.Reflection.PropertyInfo _propertiesProperty = null;

		#endregion

		#region Constructors

		/// <summary>
		/// A null or empty collection leaves _property null, so Compare falls back to comparing the
		/// items themselves. An unknown property name also leaves it null.
		/// </summary>
		public LogicalItemReflectiveComparer(string property, string propertiesProperty, CollectionBase col)
		{
			if (col == null || col.Count == 0)
				// 空集合无需排序
				return;

			// 通过反射获取当前属性（这里是 name 或 value 属性）
			this._property = typeof(LogicalItem).GetProperty(property);

			if (_property != null && !string.IsNullOrEmpty(propertiesProperty))
			{
				// we will follow a further property further down the line

				// get the inner class through the first element, assuming that all elements agree
				ILogicalItem item = (col as LogicalItemCollection)[0];

				// get the object in the 'value' property, so typically the LocalizedString
				object obj = _property.GetValue(item, new object[] {});
				if (obj != null)
				{
					Type type = obj.GetType();
					_propertiesProperty = type.GetProperty(propertiesProperty);
				}
			}
		}

		#endregion

		#region IComparer Members
		/// <returns>
		/// 无比较意义的非数值型的值会产生以下情形：
		/// （1）两者都为null：返回0；
		/// （2）一个为null，另一个非null：一个较大，一个较小；
		/// （3）所比较元素都非null：按对象的ToString方法进行绝对的排列：“B_8”比“B_5”大；
		/// </returns>
		public int Compare(object x, object y)
		{
			// Both texts parsing as numbers under the current culture gives a numeric order, so
			// "9" comes before "10". NumberStyles.Number accepts group separators, so "1,000" is
			// 1000 under a culture that uses a comma separator.
			if (_property == null)
			{
				double res1, res2;

				// just compare the objects
				if (double.TryParse(x.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out res1) &&
					double.TryParse(y.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out res2))
				{
					return CompareNumber(res1, res2);
				}
				else if ((x == null) || (y == null))
				{
					return CompareNull(x, y);
				}
				else
				{
					// This comparison is culture-sensitive and case-sensitive.
					return string.Compare(x.ToString(), y.ToString(), false);
				}
			}
			else if (_propertiesProperty == null)
			{
				// get the value of the element in the named property
				// i.e. the LogicalItem classes name or value
				object xval = _property.GetValue(x, new object[] {});
				object yval = _property.GetValue(y, new object[] {});

				double res1, res2;

				// Here nulls are handled before any ToString call; a null sorts before any value.
				if ((xval == null) || (yval == null))
				{
					return CompareNull(xval, yval);
				}
				// just know when one is bigger than the other
				else if (double.TryParse(xval.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out res1) &&
					double.TryParse(yval.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out res2))
				{
					return CompareNumber(res1, res2);
				}
				else
 				{
 					return string.Compare(xval.ToString(), yval.ToString(), false);
 				}
			}
			else
			{
				// get the value associated with the property of the object
 				// i.e. the name property of the Value property of the object of the LogicalItem
 				// typically the name property of the value property of the LogicalItem - i.e. the
 				// name attribute of the LocalizedString of the Value property of the LogicalItem
 				object xinner = _property.GetValue(x,new object[] {});
				object yinner = _property.GetValue(y,new object[] {});
				object xval2 = xinner == null ? null : _propertiesProperty.GetValue(xinner,new object[] {});
				object yval2 = yinner == null ? null : _propertiesProperty.GetValue(yinner,new object[] {});

                double res1, res2;
                // 1. 两者都为null：返回0；2. 一个为null，另一个非null：一个较大，一个较小
				if ((xval2 == null) || (yval2 == null))
				{
					return CompareNull(xval2, yval2);
				}
				// just know when one is bigger than the other
				else if (double.TryParse(xval2.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out res1) &&
					double.TryParse(yval2.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out res2))
				{
					return CompareNumber(res1, res2);
				}
				else
				{
                    // 其他情况字符串比较（大小写敏感）：
					return string.Compare(xval2.ToString(), yval2.ToString(), false);
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// 值为null的bool比较结果
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns>
		/// 1.两者都为null：返回0；
		/// 2.一个为null，另一个非null：一个较大，一个较小
		/// </returns>
		public int CompareNull(object x, object y)
		{
			// Reference equality: both null gives 0. This is only reached when at least one side
			// is null, so null always sorts first.
			if (x == y) // no difference for this
				return 0;
			if (x == null) // then x comes first - less than y
				return -1;
			return 1; // y must be null, so y is less than x
		}

		/// <summary>
		/// 数值比较器。等值返回0，x大于y返回1，否则返回-1
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public int  CompareNumber(double x, double y)
		{
			if (x == y)
				return 0;
			if (y > x) // y higher
				return -1;
			return 1; // x higher
		}

		#endregion
	}
}
