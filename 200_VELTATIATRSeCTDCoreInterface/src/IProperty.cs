using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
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
        object GetValue(String name);
        object GetValue(String name, Object defaultValue);
        void SetValue(String name, Object value);
        void SetValue(String name, Object value, TypeCode typeCode);
        void Save();
    }
}
