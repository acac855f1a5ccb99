/*
 * A string-keyed, string-valued attribute store for a job ticket, with key and value views,
 * clearing, lookup and removal.
 */
using System.Collections;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Common.Core.Interface;


namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
	public interface IJobAttributes
	{

		string this[string key]
		{
			get;
			set;
		}
		ICollection Keys
		{
			get;
		}
		ICollection Values
		{
			get;
		}

		void Clear();

		bool Contains(string key);

		void Remove(string key);
	}
}
