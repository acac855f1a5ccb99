/*
 * Exception type offering the three standard Exception constructors and adding no members of its
 * own.
 */
namespace VELTATIA.TRS.Common.Core.Logic {
	using System;

	public class CorruptedTableMatchRuleException : Exception {

		public CorruptedTableMatchRuleException()  {}
		public CorruptedTableMatchRuleException(string msg) : base(msg) {}
		public CorruptedTableMatchRuleException(string msg, Exception inner) : base(msg, inner) {}
	}
}
