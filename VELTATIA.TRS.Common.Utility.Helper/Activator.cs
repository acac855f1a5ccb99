/*
 * Creates objects of a requested type, using a replacement type instead when application settings
 * name one or when an earlier creation recorded one. CreateInstance gets a single replacement from
 * GetNewType, which checks the cache first and then the appSettings entry keyed by the type's full
 * name, and falls back to the requested type itself. CreateInstances reads a configuration section
 * named by the full name to get several replacement types. Each created object must be an instance
 * of the requested type, and every accepted concrete type is recorded in the static _types table
 * under the requested full name.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Text;

using log4net;

namespace VELTATIA.TRS.Common.Utility.Helper
{
	#region Activator class

	public class Activator
	{
		#region Private constructors

		/// <summary>
		/// Throws, so the class is used only through its static members.
		/// </summary>
		private Activator(): base()
		{
			throw new NotSupportedException();
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns null for a null type. If the replacement yields null (bad constructor match or
		/// wrong type), the requested type is tried next; a TargetInvocationException from a
		/// constructor propagates instead of falling back.
		/// </summary>
		public static object CreateInstance(Type type, object[] args)
		{
			if(type == null)
				return null;

			string fullName = type.FullName;

			// Once a type is recorded, the first entry of the cached list wins over the
			// appSettings entry, and that entry may be the requested type itself after an earlier
			// fallback.
			Type newType = GetNewType(fullName);
			if(newType != null)
			{
				object newObject = CreateInstanceInternal(fullName, type, newType, args);
				if(newObject != null)
					return newObject;
			}

			return CreateInstanceInternal(fullName, type, type, args);
		}

		/// <summary>
		/// The result array's element type is the requested type. It holds every configured type
		/// that constructs, else one instance of the type itself, else nothing.
		/// </summary>
		public static Array CreateInstances(Type type, object[] args)
		{
			if(type != null)
			{
				string fullName = type.FullName;

				Type[] newTypes = GetNewTypes(fullName);
				if(newTypes != null)
				{
					Array result = CreateInstancesInternal(fullName, type, newTypes, args);
					if(result != null
						&& result.Length > 0)
						return result;
				}

				// Reached when no types are configured or none of them produced an instance.
				object instance = CreateInstanceInternal(fullName, type, type, args);
				if(instance != null)
				{
					Array result = Array.CreateInstance(type, 1);
					result.SetValue(instance, 0);
					return result;
				}
			}

			return Array.CreateInstance(type, 0);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Uses any public or non-public instance constructor matching args, and accepts the object
		/// only if it is assignable to type. A TargetInvocationException (the constructor threw) is
		/// logged and rethrown; any other failure is logged and yields null.
		/// </summary>
		private static object CreateInstanceInternal(string fullName, Type type, Type newType, object[] args)
		{
			try
			{
				object newObject = System.Activator.CreateInstance(
					newType,
					_bindingAttr,
					null,
					args,
					null);
				if(newObject == null)
					return null;

				// the instance must be of a derived type
				if(type.IsInstanceOfType(newObject))
				{
					// record
					if(_types.Contains(fullName))
					{
						// The list is locked during the check and the add, so each concrete type
						// appears at most once per requested name.
						ArrayList newTypeList = (ArrayList)_types[fullName];
						lock(newTypeList)
						{
							if(!newTypeList.Contains(newType))
								newTypeList.Add(newType);
						}
					}
					else
					{
						ArrayList list = new ArrayList();
						list.Add(newType);
						lock(_types)
						{
							_types[fullName] = list;
						}
					}

					return newObject;
				}
			}
			catch(TargetInvocationException ex)
			{
				StringBuilder messages = new StringBuilder("Failed to create instance\n");
				messages.AppendFormat("fullName: '{0}'\n", fullName);
				messages.AppendFormat("type: '{0}'\n", type);
				messages.AppendFormat("newType: '{0}'\n", newType);
				if(args != null)
				{
					foreach(object arg in args)
						messages.AppendFormat("args: '{0}'\n", arg);
				}

				_log.Debug(messages.ToString(), ex);
				throw;
			}
			catch(Exception ex)
			{
				StringBuilder messages = new StringBuilder("Failed to create instance\n");
				messages.AppendFormat("fullName: '{0}'\n", fullName);
				messages.AppendFormat("type: '{0}'\n", type);
				messages.AppendFormat("newType: '{0}'\n", newType);
				if(args != null)
				{
					foreach(object arg in args)
						messages.AppendFormat("args: '{0}'\n", arg);
				}

				_log.Debug(messages.ToString(), ex);
			}

			return null;
		}

		/// <summary>
		/// Tries the types in order and skips those that yield null.
		/// </summary>
		private static Array CreateInstancesInternal(string fullName, Type type, Type[] newTypes, object[] args)
		{
			ArrayList list = new ArrayList();

			foreach(Type newType in newTypes)
			{
				object instance = CreateInstanceInternal(fullName, type, newType, args);
				if(instance != null)
					list.Add(instance);
			}

			return list.ToArray(type);
		}

		/// <summary>
		/// Any exception is logged and null is returned, and Type.GetType also gives null for a
		/// name it cannot resolve.
		/// </summary>
		private static Type GetNewType(string fullName)
		{
			try
			{
				if(_types.Contains(fullName))
				{
					ArrayList list = (ArrayList)_types[fullName];
					return (Type)list[0];
				}

				string typeName = ConfigurationManager.AppSettings[fullName];
				if(!StringHelper.IsNullOrEmpty(typeName, true))
					return Type.GetType(typeName);
			}
			catch(Exception ex)
			{
				StringBuilder messages = new StringBuilder("Failed to get type\n");
				messages.AppendFormat("fullName: '{0}'\n", fullName);

				_log.Debug(messages.ToString(), ex);
			}

			return null;
		}

		private static Type[] GetNewTypes(string fullName)
		{
			// Recorded types are reused only when no section exists for the name. When a section
			// exists, it is read again on every call.
			if(_types.Contains(fullName) && ConfigurationManager.GetSection(fullName) == null)
				return (Type[])((ArrayList)_types[fullName]).ToArray(typeof(Type));

			System.Collections.Specialized.NameValueCollection typeNames = (System.Collections.Specialized.NameValueCollection)ConfigurationManager.GetSection(fullName);
			ArrayList list = new ArrayList();
			if(typeNames != null)
			{
				// Each value is a type name. Blank or unresolvable names are skipped, and a
				// failure on one entry is logged without stopping the rest.
				foreach(String name in typeNames)
				{
					try
					{
						string typeName = typeNames[name];
						if(StringHelper.IsNullOrEmpty(typeName, true))
							continue;

						Type type = Type.GetType(typeName);
						if(type != null)
							list.Add(type);
					}
					catch(Exception ex)
					{
						StringBuilder messages = new StringBuilder("Failed to get new types\n");
						messages.AppendFormat("fullName: '{0}'\n", fullName);
						messages.AppendFormat("name: '{0}'\n", name);

						_log.Debug(messages.ToString(), ex);
					}
				}
			}

			return (Type[])list.ToArray(typeof(Type));
		}

		#endregion

		#region Private fields

		private const BindingFlags _bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		/// <summary>
		/// Maps a requested type's full name to an ArrayList of concrete types that produced valid
		/// instances.
		/// </summary>
		private static readonly Hashtable _types = new Hashtable();
		private static readonly ILog _log = LogManager.GetLogger(typeof(Activator));

		#endregion
	}

	#endregion
}
