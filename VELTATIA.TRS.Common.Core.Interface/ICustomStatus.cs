using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Interface;
namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Summary description for ICustomStatus.
	/// </summary>
	public interface ICustomStatus : IComparable, INamedObject, IIdObject, IDisposable, IWCFObject<VelvovoCustomstatus>
	{
		/// <summary>
		/// Key of the status itself, kept apart from the IIdObject identity this interface also
		/// carries.
		/// </summary>
		long StatusKey { get; set; }

		string StatusType { get; set; }

		bool IsSystem { get; set; }

		/// <summary>
		/// A status is looked up by the pair of name and type, not by name alone, so both must be
		/// passed.
		/// </summary>
		ICustomStatus GetCustomStatus(string statusName, string statusType);
		CollectionBase GetCustomStatusCollection(string statusType);
		bool StatusExists(string statusName, string statusType);
		/// <summary>
		/// Takes a key rather than an instance, so it can be asked without loading the status.
		/// </summary>
		bool IsCustomStatusUsed(long customStatusKey);
	}
}
