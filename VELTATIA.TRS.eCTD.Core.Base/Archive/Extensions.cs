/*
 * Turns values into the shapes the FirstDoc eCTD connector expects: a login string into service
 * credentials, and DMS attributes into typed service properties. ToProperty relies on SelectString
 * for the string form of each value and on GetDataType for the declared type. It then rewrites any
 * date values in the configured date format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Microsoft.Win32;
using FdkEctdConnectorPort = VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort;
using FdkEctdConnectorPortClient = VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPortClient;

namespace VELTATIA.TRS.eCTD.Core.Base.Archive;

public static class Extensions
{
    public static FdkServiceCredentials ToCredential(this string docbase, string userName, string password)
  {
    FdkServiceCredentials credentials = new FdkServiceCredentials();
    credentials.docbase = docbase;
    credentials.password = password;
    string[] loginNames = userName.Split(Path.DirectorySeparatorChar);
    if (loginNames.Length > 1)
    {
      credentials.domain = loginNames[0];
      credentials.userName = loginNames[1];
    }
    else
      credentials.userName = userName;

    return credentials;
  }

  public static FdkServiceProperty ToProperty(DmsAttributeInfo attribute)
  {
    FdkServiceProperty property= new FdkServiceProperty();
    property.name = attribute.Name;
    property.dataType = GetDataType(attribute);
    // SelectString first writes dates as yyyyMMdd; the loop below overwrites them when a different
    // format is configured.
    property.values = SelectString(attribute.Values );
    // The date format sent to the service defaults to yyyyMMdd, and date values are written in
    // that format.
    string setting = AppSettings.Get("GARVANEX.FirstDoc.DateFormat");
        if (string.IsNullOrEmpty(setting))
            setting = "yyyyMMdd";
    property.dateFormat = setting;
    for (int i = 0; i < attribute.Values.Count; i++)
    {
      if (Convert.GetTypeCode(attribute.Values[i]) == TypeCode.DateTime)
        property.values[i] = ((DateTime)attribute.Values[i]).ToString(setting);
    }

    return property;
  }

  public static string[] SelectString(IList<object> objects)
  {
    string[] tmp = new string[objects.Count];
    for (int i = 0; i < objects.Count; i++)
    {
      // A null value has TypeCode.Empty and becomes an empty string through Convert.ToString.
      if (Convert.GetTypeCode(objects[i]) == TypeCode.DateTime)
        tmp[i] = ((DateTime)objects[i]).ToString("yyyyMMdd");
      else
        tmp[i] = Convert.ToString(objects[i]);
    }

    return tmp;
  }

  /// <summary>
  /// The type comes from the first value only; empty lists and unmapped types are sent as fdString.
  /// </summary>
  public static FdkDataType GetDataType(DmsAttributeInfo attribute)
  {
    if (attribute.Values.Count == 0) return FdkDataType.fdString;

    switch (Convert.GetTypeCode(attribute.Values[0]))
    {
      case TypeCode.Boolean:
        return FdkDataType.fdBoolean;

      // Char and every integer type up to 32 bits are sent as fdInteger, and 64-bit types are sent
      // as fdLong.
      case TypeCode.Char:
      case TypeCode.SByte:
      case TypeCode.Byte:
      case TypeCode.Int16:
      case TypeCode.UInt16:
      case TypeCode.Int32:
      case TypeCode.UInt32:
        return FdkDataType.fdInteger;

      case TypeCode.Int64:
      case TypeCode.UInt64:
        return FdkDataType.fdLong;

      case TypeCode.Single:
      case TypeCode.Double:
      case TypeCode.Decimal:
        return FdkDataType.fdDouble;

      case TypeCode.DateTime:
        return FdkDataType.fdDate;

      default:
        return FdkDataType.fdString;

    }
  }
    }
