/*
 * Describes a key/value property that has alternative names and a mandatory flag, with
 * IsCompatible comparing it against another property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IProperty
    {
        string Key { get; }
        string Value { get; }
        string[] Aliases { get; }
        bool IsCompatible( IProperty property );
        bool IsMandatory { get; }
    }
}
