/*
 * Reflection and serialization helpers: reading a property by name, building a new model from a
 * DataRow by matching column names to properties or by a supplied column-to-property map, and
 * deep-copying an object by serializing it into a memory stream and reading it back.
 */
using System;

using System.Collections.Generic;

using System.Linq;


using System.IO;

using System.Reflection;



using System.Runtime.Serialization;

using System.Runtime.Serialization.Formatters.Binary;

using System.Data;



namespace VELTATIA.TRS.Common.Utility.Helper.Extensions

{
	public static class ObjectExtension

	{

        public static object GetPropertyValue(this object obj, string propertyName)
        {
            if (obj == null)
                return null;

            Type objType = obj.GetType();

            // The name match is case-sensitive and skips properties with no getter; a null obj or
            // an unknown name gives null, the same result as a property whose value is null.
            PropertyInfo propInfo = objType.GetProperties().FirstOrDefault(x => x.CanRead && x.Name == propertyName);

            if (propInfo == null)
                return null;

            object retValue;

            // The listed reflection failures become null, including an exception thrown by the
            // getter itself, which arrives wrapped in TargetInvocationException; any other
            // exception propagates.
            try
            {
                retValue = propInfo.GetValue(obj, null);
            }
            catch (TargetException)
            {
                retValue = null;
            }
            catch (TargetInvocationException)
            {
                retValue = null;
            }
            catch (TargetParameterCountException)
            {
                retValue = null;
            }
            catch (MethodAccessException)
            {
                retValue = null;
            }
            
            return retValue;
        }


		public static T ConvertToModel<T>(this DataRow row) where T : class, new()
		{
			var model = new T();

			var objProperties = model.GetType().GetProperties().Select(p => p.Name).ToList();

			// List's own ForEach is used here, not the exception-swallowing extension, so a failed
			// conversion throws out of ConvertToModel.
			row.Table.Columns.Cast<DataColumn>().Select(t => t.ColumnName).ToList()
				.ForEach((colName) =>
				{
					// Columns match properties ignoring case, so column USER_ID fills property
					// User_Id; a column with no matching property is skipped.
					var prop = objProperties.FirstOrDefault(p => String.Equals(p, colName, StringComparison.OrdinalIgnoreCase));
					if (String.IsNullOrEmpty(prop))
						return;

					var val = row[colName] == DBNull.Value ? null : row[colName];
					var modelProp = model.GetType().GetProperty(prop);

					if (val != null)
					{
						// A Nullable<T> property takes the value converted to T. For example, a
						// decimal column bound to an int? property is converted to int.
						var type = Nullable.GetUnderlyingType(modelProp.PropertyType) ?? modelProp.PropertyType;
						val = Convert.ChangeType(val, type);
					}
					modelProp.SetValue(model, val);
				});

			return model;
		}

		public static T ConvertToModel<T>(this DataRow row, Func<object, IDictionary<string, string>> mapping) where T : class, new()
		{
			var model = new T();

			// mapping receives the row itself and returns pairs of column name to property name;
			// each key must be a column of the row, and each value the exact name of a property of
			// T.
			var mappedPropDictionary = mapping(row);
			foreach (var map in mappedPropDictionary)
			{
				var prop = model.GetType().GetProperty(map.Value);
				var val = row[map.Key] == DBNull.Value ? null : row[map.Key];
				// A DBNull value is set as null; other values are converted to the underlying
				// type of nullable properties.
				if (val != null)
					val = Convert.ChangeType(val, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
				prop.SetValue(model, val);
			}

			return model;
		}

		public static T DeepCloneSerialiable<T>(this T obj)
		{
			using(var ms =new MemoryStream())
			{
				var binFormatter = new BinaryFormatter();

				binFormatter.Serialize(ms, obj);

				// The stream is rewound so that Deserialize reads from the start; T and everything
				// it references must be serializable, otherwise Serialize throws.
				ms.Position = 0;

				return (T)binFormatter.Deserialize(ms);
			}
		}

		public static T DeepCloneDataContract<T>(this T obj)
		{
			using(var ms = new MemoryStream())
			{
				// The serializer is built for the declared T, not the runtime type.
				var dataContractSerializer = new DataContractSerializer(typeof(T));

				dataContractSerializer.WriteObject(ms, obj);
				ms.Position = 0;
				return (T)dataContractSerializer.ReadObject(ms);
			}
		}
	}
}
