using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary> A name with a value, e.g. an argument of an exception. </summary>
    public interface INameValueItem
    {
        string Name { get; set; }
        string Value { get; set; }
        IEnumerable<INameValueItem> FromException(Exception exception);
        IEnumerable<INameValueItem> FromObjects(string name, params object[] objects);
    }
}
