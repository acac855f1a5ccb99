using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Summary description for IModule.
    /// </summary>
    public interface IModule : IComparable
    {
        /// <summary>
        /// Module number; IComparable orders modules.
        /// </summary>
        int Number { get; set; }

        /// <summary>
        /// Returns a copy of the module.
        /// </summary>
        IModule Clone();
        /// <summary>
        /// Text form of the module.
        /// </summary>
        string ToString();

        /// <summary>
        /// Creates a collection of all defined NDAObjects.
        /// </summary>
        CollectionBase CreateModules();
    }
}
