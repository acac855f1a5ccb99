/*
 * Declares a regional object with a name and an id. It maps country codes to names and finds
 * regions by name, type or application id.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IRegionalObject : INamedObject, IIdObject, IDisposable
    {
        /// <summary>
        /// All and Unknown are instance properties that each return an IRegionalObject.
        /// </summary>
        IRegionalObject All { get; }
        IRegionalObject Unknown { get; }

        IDictionary<string, string> CountryList { get; set; }
        string GetCountryName(string code);
        IRegionalObject GetRegionalByName(string name);
        IRegionalObject GetRegionalByType(string type);
        /// <summary>
        /// nameSort defaults to false in both list methods that take it.
        /// </summary>
        IEnumerable<IRegionalObject> GetRegionalList(bool nameSort = false);
        IEnumerable<IRegionalObject> GetRegionalDescriptionList(bool nameSort = false);
        IEnumerable<IRegionalObject> GetRegionalAllList();
        IRegionalObject GetRegionalByApplicationID(long appID);
        string GetRegionalNameByApplicationID(long appID);
    }
}
