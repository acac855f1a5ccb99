using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Utilities
{
	/// <summary>
	/// This class provide a set of methods for processing DmsCredential object.
	/// </summary>
	public class DmsCredentialUtils
	{

		/// <summary>
		/// Process a DmsCredential object to return a list of volume that need to login
		/// </summary>
		/// <param name="dmsCredential"></param>
		/// <param name="volumeName"></param>
		/// <returns></returns>
		public List<string> ProcessDmsCredential(DmsCredential dmsCredential, string volumeName)
		{
			// Holds one entry per mapping, duplicates kept: the user-name part of MappedUserName.
			// As a side effect each mapping's Domain is set.
			var result = new List<string>();

			if (dmsCredential.DmsMappings != null)
				for(var i = 0; i < dmsCredential.DmsMappings.Count; i++)
				{
					var dmsMapping = dmsCredential.DmsMappings[i];

					string temp;
					string domain;

					//Get Username & Domain
					ProcessUserLoginName(dmsMapping.MappedUserName, out temp, out domain);

					//Add volume which its user need to login
					result.Add(temp);

					//Set domain of user
					dmsMapping.Domain = domain;
				}

			// Fills UserName only when empty, from the first mapping whose Volume matches
			// case-insensitively. The full MappedUserName is kept, domain included, and UserName
			// stays null if nothing matches.
			if (string.IsNullOrEmpty(dmsCredential.UserName) && dmsCredential.DmsMappings != null)
				dmsCredential.UserName = dmsCredential.DmsMappings.Where(x => string.Compare(x.Volume, volumeName, true) == 0).Select(x => x.MappedUserName).FirstOrDefault();

			return result;
		}

		/// <summary>
		/// This method used to process a login name to returned the: user name and domain of input loginName
		/// </summary>
		/// <param name="loginName"> login name(domain\username). </param>
		/// <param name="userName"> string parameters, return the userName.</param>
		/// <param name="domain"> string parameters, return the domain</param>
		public void ProcessUserLoginName(string loginName, out string userName, out string domain)
		{
			domain = string.Empty;

			var index = loginName.IndexOf(@"\", System.StringComparison.Ordinal);

			if (index != -1)
			{
				userName = loginName.Substring(index + 1);
				domain = loginName.Substring(0, index);
			}
			else
			{
				userName = loginName;
			}
		}
	}
}
