/*
 * Declares a tab setting with a tab template, a master page, a face-out flag and a node number
 * flag, plus a tab list query.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ITab : INamedObject, IIdObject, IDisposable, IWCFObject<VELTATIA.TRS.Common.Data.Domain.IpubTab>
    {       
        bool IsFaceOut { get; set; }
        ITabTemplate TabTemplate { get; set; }
        IMasterPage MasterPage { get; set; }
        bool UseNodeNumber { get; set; }
        /// <summary>
        /// Takes an IUser and returns a non-generic CollectionBase.
        /// </summary>
        CollectionBase GetTabList(IUser user);
    }
}
