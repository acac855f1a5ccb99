/*
 * XML-serializable pair of a permission object and an operation, written as a Perm element with
 * obj and op attributes.
 */
using System;
using System.Xml.Serialization;
using VELTATIA.TRS.Common.PDF.Interface.Enums;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
  [XmlType("Perm")]
  public struct PermissionRequest
  {
    [XmlAttribute("obj")]
    public PermissionRequestObject Object;
    [XmlAttribute("op")]
    public PermissionRequestOperation Operation;
  }
}
