/*
 * Exception that carries a list of named arguments. The arguments are added after construction and
 * shown one per line by ToString.
 */
using System;
using System.Collections;
using System.Text;

using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Data.Logic
{
	public class TrsException : Exception
	{
	    #region -- Constructors --

	    public TrsException(string message)
	        : base(message)
	    { }

	    /// <summary>
	    /// Uses the inner exception's message as its own message.
	    /// </summary>
	    public TrsException(Exception innerException)
            : base(innerException.Message, innerException)
	    { }


	    #endregion


	    #region -- Public Methods --

	    public void AddArgument(string name, object value)
	    {
	        // Stores the value's ToString text at the time of the call, so later changes to the
	        // object are not reflected.
	        _arguments.Add(new NameValueItem(name, value.ToString()));
	    }

	    #endregion


	    #region -- Public Properties --

	    public INameValueItem[] Arguments
	    {
	        // Builds a new array on each read, so changing the returned array does not change the
	        // stored arguments.
	        get { return (INameValueItem[]) _arguments.ToArray(typeof(INameValueItem)); }
	    }

	    #endregion


	    #region -- Public Methods (Overridden) --

	    public override string ToString()
	    {
	        StringBuilder s = new StringBuilder(base.ToString());
	        foreach(INameValueItem item in _arguments)
	        {
	            // Each argument adds a new line with a tab before the name and another before the
	            // value, for example "\n\tid:\t42".
	            s.AppendFormat("\n\t{0}:\t{1}", item.Name, item.Value);
	        }

	        return s.ToString();
	    }

	    #endregion


	    #region -- Private Member Variables --

	    private readonly ArrayList _arguments = new ArrayList();

	    #endregion

	}
}
