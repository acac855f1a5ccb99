/*
 * Holds checksums keyed by href in a case-insensitive StringDictionary and looks up a leaf's
 * checksum in it. Add and AddRange fill the dictionary. GetChecksum tries an exact href match
 * first, then a suffix match, and breaks ties by submission name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.Common.Utility.Helper;

using log4net;


namespace VELTATIA.TRS.eCTD.Core.Base
{
	/// <summary>
	///		A collection of checksum infos.
	/// </summary>
	public class Checksums : IChecksums
	{
		#region fields

		/// <summary>
		///		The logger.
		/// </summary>
		private readonly ILog _log = log4net.LogManager.GetLogger( typeof(Checksums) );
		/// <summary>
		///		The checksum infos.
		/// </summary>
		protected readonly StringDictionary _checksums = new StringDictionary();

        #endregion
        #region properties

        /// <summary>
        /// Returns the live dictionary, which AddRange reads from another instance.
        /// </summary>
        public StringDictionary ChecksumDictionary
        {
            get { return _checksums; }
        }

        #endregion

        #region methods

        /// <summary>
        ///		Gets the corresponding checksum of a leaf.
        /// </summary>
        /// <param name="leaf"></param>
        /// <returns></returns>
        public virtual string GetChecksum( ILeaf leaf )
		{
			try
			{
				string href = leaf.HRef;

				if (href != null && href.Length > 0) {
					if (_checksums.ContainsKey(href))
					return _checksums[href];

					Dictionary<string, string> selected = new Dictionary<string, string>();
					foreach ( System.Collections.DictionaryEntry entry in _checksums )
					{
						string file = entry.Key as string;
						if ( file == null )
							continue;
						// Suffix match, e.g. href "m1/x.pdf" matches key "app/0001/m1/x.pdf".
						if ( file.EndsWith(href) ) {
							selected.Add( file, entry.Value as string );
						}
					}

					if ( selected.Count == 1 )
					{
						return selected.FirstOrDefault().Value;
					}
					else if ( selected.Count > 1 )
					{
						foreach ( var sel in selected )
						{
							string key = sel.Key;
							// With several matches, the first key containing the submission name
							// plus "/" after its first character wins.
							if ( key.IndexOf(leaf.Submission.Name + "/") > 0 )
							{
								return sel.Value;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged, and the method then returns null.
				_log.Error( string.Format( "Can't get checksum for leaf '{0}'.", leaf.Id ), ex );
			}

			// Also reached for an empty href, no match, or several matches with none in the
			// submission.
			return null;
		}

		/// <summary>
		///		Adds all checksum infos of given checksums to the instance.
		/// </summary>
		/// <param name="checksums"></param>
		public virtual void AddRange( IChecksums checksums )
		{
			foreach ( System.Collections.DictionaryEntry checksum in checksums.ChecksumDictionary )
			{
				// The casts assume string keys and values.
				Add( (string) checksum.Key, (string) checksum.Value );
			}
		}

        /// <summary>
        /// Adds the specified href.
        /// </summary>
        /// <param name="href">The href.</param>
        /// <param name="checksum">The checksum.</param>
        public virtual void Add( string href, string checksum )
		{
			// Blank hrefs are ignored.
			if ( StringHelper.IsNullOrEmpty( href, true ) )
				return;
			if ( _checksums.ContainsKey(href) )
			{
				// A blank checksum never overwrites an existing one, but a new href is stored even
				// with a blank checksum.
				if ( !StringHelper.IsNullOrEmpty( checksum, true ) )
					_checksums[href] = checksum;
			}
			else
				_checksums.Add( href, checksum );
		}

		#endregion

		#region IDisposable

		public virtual void Dispose()
		{
		}
		#endregion
	}
}
