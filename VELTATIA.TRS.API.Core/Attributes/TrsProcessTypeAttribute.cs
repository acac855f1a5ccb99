/*
 * Holds a nested enumeration of comment process kinds: new, reply and edit.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace VELTATIA.TRS.API.Core.Attributes
{
	public class TRSProcessTypeAttribute
	{
		public enum ProcessType
		{
			NewComment,
			ReplyComment,
			EditComment
		}
	}
}
