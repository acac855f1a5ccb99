/*
 * Declares a cloneable registry of root keys for system, users, current and local user, domains
 * and SSO profiles, backed by a DataSet that can be saved or refreshed.
 */
using System;
using System.Data;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IRegistry : ICloneable
    {
        IRegistryKey System { get; }
        IRegistryKey Users { get; }
        IRegistryKey CurrentUser { get; }
        IRegistryKey LocalUser { get; }
        IRegistryKey Domains { get; }
        IRegistryKey SsoProfile { get; }
        DataSet DataSet { get; }

        void Save();
        /// <summary>
        /// Save also has an overload that takes a registry DataSet.
        /// </summary>
        void Save(DataSet dsRegistry);
        void Refresh();      
    }
}
