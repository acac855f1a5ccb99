/*
 * Wraps one XML attribute, with its value readable and writable as a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    public interface IAttribute
    {
        string Value { get; set; }
    }
}
