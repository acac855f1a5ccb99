/*
 * Adds an enabled flag to DescriptiveObject and gives it custom serialization. The flag can only
 * be set through a constructor, because IsEnabled has no setter. GetObjectData writes five keys
 * and the protected constructor reads the same five back, so renaming a key on one side breaks the
 * round trip.
 */
using System;
using System.Runtime.Serialization;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.Common.Data.Logic
{
	/// <summary>
	/// This class enables object inheritance for common re-occuring properties
	/// </summary>
	[DataContract()]
	public class EnabledDescriptiveObject : DescriptiveObject , ISerializable
	{
		/// <summary>
		/// Starts false and changes only through a constructor, so after construction an instance
		/// stays enabled or disabled.
		/// </summary>
		protected bool isEnabled = false;

		public EnabledDescriptiveObject(string name, string description, bool isEnabled)
		{
			Name = name;
			Description = description;
			this.isEnabled = isEnabled;
		}

		/// <summary>
		/// Called by the serializer; SerializationInfo throws if any of the five keys written by
		/// GetObjectData is missing.
		/// </summary>
		protected EnabledDescriptiveObject(SerializationInfo info, StreamingContext context)
		{
			this.Name = info.GetString("Name");
			this.Description = info.GetString("Description");
			this.Version = info.GetString("Version");
			this.OldType = info.GetString("OldType");
			this.isEnabled = info.GetBoolean("IsEnabled");
		}

		[DataMember()]
		public bool IsEnabled
		{
			get { return isEnabled; }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", Name);
			info.AddValue("Description", Description);
			info.AddValue("Version", Version);
			info.AddValue("OldType", OldType);
			info.AddValue("IsEnabled", isEnabled);
		}
	}
}
