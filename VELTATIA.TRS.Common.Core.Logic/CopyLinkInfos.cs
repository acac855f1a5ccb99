/*
 * Records how source submissions and leaves map to their copies on the target side. When
 * standardizing links and bookmarks is enabled, it also finds the target leaf that a copied link
 * should point to. Callers register pairs through AddSubmission and AddLeaf, then look up target
 * keys, where long.MaxValue means no mapping. GetCompatibleTargetLeaf finds a folder through
 * GetCompatibleFolder and the FolderGetMatchScore delegate, then searches that folder and the
 * submission for a matching leaf, caching each result per leaf ID.
 */
namespace VELTATIA.TRS.Common.Core.Logic
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Data.Interface;
	using VELTATIA.TRS.Common.Logging.Timer;
	using VELTATIA.TRS.Common.Security.Interface;
	using VELTATIA.TRS.Common.Utility.Helper.Extensions;
	using log4net;

	public class CopyLinkInfos : ICopyLinkInfos
	{
		/// <summary>
		/// Bit flags combined with OR in GetTargetLinkLeaf; 16 and 32 use separate bits, so a leaf
		/// matching both gets 48 and each test below masks out one bit.
		/// </summary>
		private const long DefaultNoMatch = 0;
		private const long MatchedHrefScore = 16;
		private const long MatchedDmsInfoScore = 32;
		
		/// <summary>
		/// Source submission ID to target submission ID; registering the same source again
		/// overwrites its earlier target.
		/// </summary>
		private readonly IDictionary<long, long> _submissions = new Dictionary<long, long>();
		/// <summary>
		/// Source leaf ID to target leaf ID, filled together with _targetLeaves by AddLeaf.
		/// </summary>
		private readonly IDictionary<long, long> _leaves = new Dictionary<long, long>();
        private readonly IDictionary<long, ILeafObject> _targetLeaves = new Dictionary<long, ILeafObject>();
		/// <summary>
		/// When false, GetCompatibleTargetLeaf returns null without searching.
		/// </summary>
		public bool IsStandardizeLinkAndBookmark { get; set; } = false;
		public bool ForceCopyLinks { get; set; } = false;

		/// <summary>
		/// Scores a candidate folder against the source folder's property values; Match calls it
		/// directly, so it has to be assigned before any folder matching runs.
		/// </summary>
		public virtual Func<IFolderObject, StringDictionary, byte> FolderGetMatchScore { get; set; }

		/// <summary>
		/// Keys are "submissionID-renditionID" strings; only presence matters, and the stored value
		/// is always true.
		/// </summary>
		private readonly IDictionary<string, bool> _processed = new Dictionary<string, bool>();

		/// <summary>
		/// Results of GetCompatibleTargetLeaf keyed by the passed leaf's ID; null results are
		/// stored and returned like any other.
		/// </summary>
		private readonly IDictionary<long, ILeaf> _standalizeTargetLeaves = new Dictionary<long, ILeaf>();

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public CopyLinkInfos()
		{
			User = null;
		}
		public CopyLinkInfos(IUser user)
		{
			User = user;
		}

		/// <summary>
		/// Null when built with the parameterless constructor; assigned only at construction.
		/// </summary>
		public IUser User { get; }

		public IEnumerable TargetLeaves
		{
			get { return this._targetLeaves.Values; }
		}

		//prepare
		public virtual void AddSubmission(ISubmission sourceSubmission, ISubmission targetSubmission)
		{
			// Null on either side leaves the map unchanged instead of throwing.
			if (sourceSubmission == null || targetSubmission == null) return;
			
			this._submissions[sourceSubmission.ID] = targetSubmission.ID;
		}

		/// <summary>
		/// A null submission or an unregistered ID both give long.MaxValue, so that value, not
		/// zero, signals no mapping.
		/// </summary>
		public virtual long GetTargetSubmissionKey(ISubmission sourceSubmission)
		{
			if (sourceSubmission == null)
			{
				return long.MaxValue;
			}
			else
			{
				long value;
				if (this._submissions.TryGetValue(sourceSubmission.ID, out value))
				{
					return value;
				}
			}

			return long.MaxValue;
		}

		public virtual long GetTargetSubmissionKey(long submissionId)
		{
			// ID 0 is treated as no submission and yields long.MaxValue without consulting the
			// map.
			if (submissionId == 0)
			{
				return long.MaxValue;
			}
			else
			{
				long value;
				if (this._submissions.TryGetValue(submissionId, out value))
				{
					return value;
				}
			}

			return long.MaxValue;
		}

		public virtual void AddLeaf(ILeafObject sourceLeaf, ILeafObject targetLeaf)
		{
			if (sourceLeaf == null || targetLeaf == null) return;
			
			this._leaves[sourceLeaf.ID] = targetLeaf.ID;
			// Kept so TargetLeaves can hand out the leaf objects themselves, not just their keys.
			this._targetLeaves[targetLeaf.ID] = targetLeaf;
		}

		public virtual long GetTargetLeafKey(ILeaf sourceLeaf)
		{
			// A null leaf and an unmapped ID both fall through to long.MaxValue.
			if (sourceLeaf == null)
			{
				// no source leaf
			}
			else
			{
				long value;
				if (this._leaves.TryGetValue(sourceLeaf.ID, out value))
				{
					return value;
				}
			}

			return long.MaxValue;
		}

		/// <summary>
		/// Get this leaf's corresponded leaf on target
		/// </summary>
		/// <param name="sourceTargetLeaf">this leaf's target</param>
		/// <param name="targetSourceLeaf">the leaf object points to this leaf (on target)</param>
		/// <returns>its corresponded leaf on target</returns>
		public virtual ILeaf GetCompatibleTargetLeaf(ILeaf sourceTargetLeaf, ILeaf targetSourceLeaf)
		{
			try
			{
				// With standardizing off, this returns before any timing, caching or lookup.
				if (!IsStandardizeLinkAndBookmark) return null;
				using (LogTimerFactory.JobProcessTimer(Log, "GetCompatibleTargetLeaf"))
				{
					ILeaf resultLeaf = null;
					// A cached answer, including a cached null, is returned without searching
					// again.
					if (_standalizeTargetLeaves.Keys.Contains(sourceTargetLeaf.ID))
					{
						resultLeaf = _standalizeTargetLeaves[sourceTargetLeaf.ID];
						return resultLeaf;
					}
					var targetLeafObject = sourceTargetLeaf as ILeafObject;
					
					var sourceSubmissionTarget = targetSourceLeaf.Submission;
					// The folder is looked up in the submission of the leaf that points here,
					// starting from the target leaf's extension parent; when it comes back null
					// the searches below use only the submission.
					var folder = GetCompatibleFolder(targetSourceLeaf.Submission, (sourceTargetLeaf as ILeafObject)?.GetExtentionParentFolder());

					// XMetaDb leaves are matched against link leaves by rendition key and href;
					// any other locator is matched against Document leaves by href alone.
					if (targetLeafObject.FileLocator == Data.Interface.Enums.FileLocator.XMetaDb)
					{
						resultLeaf = GetTargetLinkLeaf(targetLeafObject, folder, sourceSubmissionTarget);
					}
					else
					{
						resultLeaf = GetTargetCopyLeaf(targetLeafObject, folder, sourceSubmissionTarget);
					}

					try
					{
						// Add throws ArgumentException for an existing key, and the catch then
						// overwrites that entry.
						_standalizeTargetLeaves.Add(sourceTargetLeaf.ID, resultLeaf);
					}
					catch (ArgumentException)
					{
						_standalizeTargetLeaves[sourceTargetLeaf.ID] = resultLeaf;
					}
					return resultLeaf;
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetCompatibleTargetLeaf throws an exception: ", ex);
				return null;
			}
		}
		
		//in L2, indexing submission will mix target and source leaves in one list 
		//so create either link-link or copy-copy linking
		public virtual ILeaf GetTargetLinkLeaf(ILeafObject sourceTargetLeaf, IFolderObject folder, ISubmission submission)
		{
			ILeaf matchedDmsInfoCond = null;
			ILeaf matchedHrefCond = null;
			ILeaf matchedAllCond = null;
			// The rendition is read without a check, so the leaf must have a DmsRendition.
			long targetDmsRenditionKey = sourceTargetLeaf.DmsRendition.ID;
			string targetHref = sourceTargetLeaf.HRef;

			if (folder != null && folder.Leaves != null)
			{
				// Only XMetaDb leaves are scored; a leaf matching both rendition key and href ends
				// the loop, while a leaf matching one criterion is kept only if that criterion's
				// slot is still empty.
				Parallel.ForEach(folder.Leaves.ToArray(), (leaf, state) =>
				{
					ILeafObject currentLeaf = leaf as ILeafObject;

					if (currentLeaf != null && currentLeaf.FileLocator == Data.Interface.Enums.FileLocator.XMetaDb)
					{
						long matchedDmsInfoAndHrefScore = DefaultNoMatch;

						if (currentLeaf.DmsRenditionKey == targetDmsRenditionKey)
						{
							// With equal rendition key and href the score becomes 32 | 16 = 48, so
							// both masks below are nonzero.
							matchedDmsInfoAndHrefScore |= MatchedDmsInfoScore;
						}

						if (currentLeaf.HRef == targetHref)
						{
							matchedDmsInfoAndHrefScore |= MatchedHrefScore;
						}
						if ((matchedDmsInfoAndHrefScore & MatchedDmsInfoScore) > 0 && (matchedDmsInfoAndHrefScore & MatchedHrefScore) > 0)
						{
							matchedAllCond = currentLeaf;
							state.Stop();
						}
						else if ((matchedDmsInfoAndHrefScore & MatchedDmsInfoScore) > 0 && matchedDmsInfoCond == null)
						{
							matchedDmsInfoCond = currentLeaf;
						}
						else if ((matchedDmsInfoAndHrefScore & MatchedHrefScore) > 0 && matchedHrefCond == null)
						{
							matchedHrefCond = currentLeaf;
						}
					}
				});
			}

			// The submission is searched only when the folder gave no full match; partial matches
			// already taken from the folder stay, since each slot is filled only while empty.
			if(matchedAllCond == null)
			{ 
				Parallel.ForEach(submission.Leaves.ToArray<object>(), (leaf, state) =>
				{
					ILeafObject currentLeaf = leaf as ILeafObject;

					if (currentLeaf != null && currentLeaf.FileLocator == Data.Interface.Enums.FileLocator.XMetaDb)
					{
						long matchedDmsInfoAndHrefScore = DefaultNoMatch;

						if (currentLeaf.DmsRenditionKey == targetDmsRenditionKey)
						{
							matchedDmsInfoAndHrefScore |= MatchedDmsInfoScore;
						}

						if (currentLeaf.HRef == targetHref)
						{
							matchedDmsInfoAndHrefScore |= MatchedHrefScore;
						}
						if ((matchedDmsInfoAndHrefScore & MatchedDmsInfoScore) > 0 && (matchedDmsInfoAndHrefScore & MatchedHrefScore) > 0)
						{
							matchedAllCond = currentLeaf;
							state.Stop();
						}
						else if ((matchedDmsInfoAndHrefScore & MatchedDmsInfoScore) > 0 && matchedDmsInfoCond == null)
						{
							matchedDmsInfoCond = currentLeaf;
						}
						else if ((matchedDmsInfoAndHrefScore & MatchedHrefScore) > 0 && matchedHrefCond == null)
						{
							matchedHrefCond = currentLeaf;
						}
					}
				});
			}

			// Preference is full match, then href only, then rendition only; null when nothing
			// matched.
			return matchedAllCond ?? matchedHrefCond ?? matchedDmsInfoCond;
		}

		
		/// <summary>
		/// Finds a Document leaf with the same href, searching the folder first and the submission
		/// only when the folder had none; returns null when neither has one.
		/// </summary>
		public virtual ILeaf GetTargetCopyLeaf(ILeafObject sourceTargetLeaf, IFolderObject folder, ISubmission submission)
		{
			ILeaf matchedHrefCond = null;
			string targetHref = sourceTargetLeaf.HRef;

			if (folder != null && folder.Leaves != null)
			{
				Parallel.ForEach(folder.Leaves.ToArray(), (leaf, state) =>
				{
					ILeafObject currentLeaf = leaf as ILeafObject;

					if (currentLeaf != null && currentLeaf.FileLocator == Data.Interface.Enums.FileLocator.Document && currentLeaf.HRef == targetHref)
					{
						matchedHrefCond = currentLeaf;
						state.Stop();
					}
				});
			}

			if (matchedHrefCond == null)
			{
				Parallel.ForEach(submission.Leaves.ToArray<object>(), (leaf, state) =>
				{
					ILeafObject currentLeaf = leaf as ILeafObject;

					if (currentLeaf != null && currentLeaf.FileLocator == Data.Interface.Enums.FileLocator.Document && currentLeaf.HRef == targetHref)
					{
						matchedHrefCond = currentLeaf;
						state.Stop();
					}
				});
			}
			return matchedHrefCond;
		}

		/// <summary>
		/// Gets compatible folder ranking by folder matching score.
		/// </summary>
		/// <param name="submission">folder's submission</param>
		/// <param name="parentFolder">the source leaf object's parent folder (source object)</param>
		/// <returns></returns>
		public virtual IFolderObject GetCompatibleFolder(ISubmission submission, IFolderObject parentFolder)
		{
			// A null parent ends the upward search and yields null.
			if (parentFolder == null) return null;
			// Extension folders are skipped by recursing to their parent until a non-extension
			// folder is reached.
			if (parentFolder.NodeGroup.IsNodeExtension)
				return this.GetCompatibleFolder(submission, parentFolder.ParentFolder);
			// Candidates share the source folder's template node ID, and the highest-scoring one
			// is chosen.
			var folders = submission.FindFolders(parentFolder.TemplateNodeID);
			return this.SelectFolder(folders, parentFolder);
		}

		public virtual bool IsProcessed(ILeafObject leaf)
		{
			var dmsRendition = leaf.GetDmsRenditionWithReference();
			
			// A leaf without a rendition counts as processed, and SetProcessed stores nothing for
			// it.
			if (dmsRendition == null) return true;

			// Submission 5 with rendition 12 gives "5-12", so the same rendition is tracked
			// separately in each submission.
			var key = string.Format("{0}-{1}", leaf.Submission.ID, dmsRendition.ID);

			return this._processed.ContainsKey(key);
		}

		public virtual void SetProcessed(ILeafObject leaf)
		{
			var dmsRendition = leaf.GetDmsRenditionWithReference();
			
			if (dmsRendition == null) return;

			var key = string.Format("{0}-{1}", leaf.Submission.ID, dmsRendition.ID);

			this._processed[key] = true;
		}

		public virtual IFolderObject SelectFolder(IEnumerable<IFolderObject> folders, IFolderObject source)
		{
			var scores = new Hashtable();

			foreach(var folder in folders)
			{
				var score = this.Match(folder, source);
				// Each folder is a Hashtable key, so a folder occurring twice in the sequence
				// makes Add throw.
				scores.Add(folder, score);
			}
			
			// Null when there are no folders or every score is 0.
			return (IFolderObject)GetMaxScoreObject(scores);
		}

		public virtual object GetMaxScoreObject(Hashtable scores)
		{
			// Entries are grouped by their byte score; among several folders sharing the top
			// score, whichever the lookup yields first is returned.
			return GetMaxScoreObjects(scores.Cast<DictionaryEntry>().ToLookup(de => (byte)de.Value, de => de.Key))
				.FirstOrDefault();
		}

		public virtual IEnumerable<T> GetMaxScoreObjects<T>(ILookup<byte, T> scores)
		{
			// An empty lookup gives 0, and a top score of 0 yields nothing; e.g. scores 0, 3, 3
			// return both objects scored 3, while 0, 0 return none.
			var maxKey = scores.Any() ? scores.Max(s => s.Key) : (byte)0;
			
			if(maxKey == 0)
				return Enumerable.Empty<T>();

			return scores[maxKey];
		}

		public virtual byte Match(IFolderObject folder, IFolderObject source)
		{
			var dictionary = new StringDictionary();

			// Attribute properties are keyed by attribute name, others by property name; the first
			// value seen for a name wins and later ones are ignored.
			foreach(var prop in source.NodeGroup.RecursiveProperties)
			{
				string name = prop.IsAttribute() ? prop.AttributeName : prop.Name;

				if (!dictionary.ContainsKey(name))
					dictionary.Add(name, prop.Value);
			}

			return this.Match(folder, dictionary);
		}

		public virtual byte Match(IFolderObject folder, StringDictionary values)
		{
			byte score = 1;
			// The result comes solely from the FolderGetMatchScore delegate.
			score = this.FolderGetMatchScore(folder, values);
			return score;
		}


	}
}
