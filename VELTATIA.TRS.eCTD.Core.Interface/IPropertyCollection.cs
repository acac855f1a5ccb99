/*
 * Groups IProperty items behind an enumerable: Initialize prepares the set, Add appends to it and
 * IsCompatible compares it with another collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IPropertyCollection : System.Collections.IEnumerable
    {
        void Initialize();
        /// <summary>
        /// The signature matches IEnumerable.GetEnumerator, so one public method satisfies both
        /// declarations.
        /// </summary>
        IEnumerator GetEnumerator();
        bool IsCompatible( IPropertyCollection properties );
        void Add( IProperty property );
    }
}
