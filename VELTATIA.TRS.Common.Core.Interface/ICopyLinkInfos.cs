/*
 * Bookkeeping for copying links: it records source and target submission and leaf pairs, returns
 * target keys for a source, marks leaves as processed and picks a compatible target leaf.
 * FolderGetMatchScore is a replaceable delegate that scores a folder against a StringDictionary as
 * a byte.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface ICopyLinkInfos
	{
		IUser User { get; }
		IEnumerable TargetLeaves { get; }

		bool IsStandardizeLinkAndBookmark { get; set; }
		bool ForceCopyLinks { get; set; }

		void AddSubmission(ISubmission sourceSubmission, ISubmission targetSubmission);
		long GetTargetSubmissionKey(long submissionId);
		long GetTargetSubmissionKey(ISubmission sourceSubmission);

		void AddLeaf(ILeafObject sourceLeaf, ILeafObject targetLeaf);
		long GetTargetLeafKey(ILeaf sourceLeaf);

		bool IsProcessed(ILeafObject leaf);
		void SetProcessed(ILeafObject leaf);

		Func<IFolderObject, StringDictionary, byte> FolderGetMatchScore { get; set; }
		ILeaf GetCompatibleTargetLeaf(ILeaf sourceTargetLeaf, ILeaf targetSourceLeaf);
	}
}
