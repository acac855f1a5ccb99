using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using System.Collections;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.API.Core.Services
{
    public interface IApiUserService                                // do not change any method signature here by using the Rename refactoring feature of Visual Studio, because it affects a generated file for TypeScript clients
    {
		/// <summary>
		/// Gets or sets a function that returns the registry factory instance.
		/// </summary>
		Func<RegistryFactory> GetRegistryFactory { get; set; }

		/// <summary>
		/// Gets or sets the user group service.
		/// </summary>
		Func<UserGroup> GetUserGroupService { get; set; }

		/// <summary>
		/// Gets the time zone asynchronous.
		/// </summary>
		/// <returns></returns>        
		Task<ArrayList> GetTimeZone();

		/// <summary>
		/// Gets the user group profile asynchronous.
		/// </summary>
		/// <param name="adminType">Type of the administration.</param>
		/// <param name="userKey">The user key.</param>
		/// <returns></returns>        
		Task<ArrayList> GetUserGroupProfile(long adminType, long userKey);
		/// <summary>
		/// Saves the time zone.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="timeZone">The time zone.</param>     
		void SaveTimeZone(IUser user, string timeZone);
	}
}
