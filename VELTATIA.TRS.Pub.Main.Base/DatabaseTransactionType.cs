namespace VELTATIA.TRS.Pub.Main.Base
{
    using System;

    /// <summary>
	/// DatabaseTransactionType enum
	/// </summary>
	public enum DatabaseTransactionType
    {
		/// <summary>
		/// enum for no transaction
		/// </summary>
		NoTransaction,

		/// <summary>
		/// enum for chaos
		/// </summary>
		Chaos,

		/// <summary>
		/// enum for read commited
		/// </summary>
		ReadCommitted,

		/// <summary>
		/// enum for read uncommited
		/// </summary>
		ReadUncommitted,

		/// <summary>
		/// enum for repeatable read
		/// </summary>
		RepeatableRead,

		/// <summary>
		/// enum for serializable
		/// </summary>
		Serializable,

		/// <summary>
		/// enum for unspecified
		/// </summary>
		Unspecified,
    }
}
