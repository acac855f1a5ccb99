/*
 * Uploads an eCTD backbone and its published output files to the FirstDoc eCTD connector web
 * service. The constructor fixes the check-in version mode and the credentials, and turns the
 * job's attributes into base properties. SaveBackbone must run before SaveOutput, because it
 * stores the backbone id that each output upload sends. Every upload opens its own Basic HTTP MTOM
 * client, sends the file bytes with the base properties plus the attributes for that call, and
 * closes the client in a finally block.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Microsoft.Win32;
using Unity;
using FdkEctdConnectorPort = VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort;
using FdkEctdConnectorPortClient = VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPortClient;

namespace VELTATIA.TRS.eCTD.Core.Base.Archive;

public class FirstDocSubmission : IDisposable
{
    private string url;
    /// <summary>
    /// The constructor switch overrides this for Major, Minor and Same; any other NextVersion value
    /// leaves minor versioning in place.
    /// </summary>
    private readonly FdkCheckinVersion version = FdkCheckinVersion.fdMinorVersion;
    private string backboneId;
    private readonly FdkServiceCredentials credential;
    private readonly FdkServiceProperty[] properties;
    private readonly DmsVolume volume;
    private IDictionary mediaTypes;
    private string defaultMediaType;
    /// <summary>
    /// Used for .xml files unless FDRD.Archive.XmlContentType is set. The value "Auto" sends XML
    /// through the repository mapping like every other extension.
    /// </summary>
    private readonly string xmlContentType = "crtext";
    private readonly string transformTxtToPdfContentType = "pdf";
    [Dependency]

    public Lazy<Common.Core.Interface.IServiceHelper> ServiceHelper { get; set; }

    public FirstDocSubmission(DmsVolume volume
                             , string url
                             , NextVersion version
                             , FdkServiceCredentials credential
                             , DmsAttributeInfo[] dmsAttributes)
    {
        string setting = ConfigurationManager.AppSettings["FDRD.Archive.XmlContentType"];
        if (!StringHelper.IsNullOrEmpty(setting, true))
            xmlContentType = setting;

        this.volume = volume;
        this.url = url;
        switch (version)
        {
            case NextVersion.Major:
                this.version = FdkCheckinVersion.fdMajorVersion;
                break;
            case NextVersion.Minor:
                this.version = FdkCheckinVersion.fdMinorVersion;
                break;
            case NextVersion.Same:
                this.version = FdkCheckinVersion.fdSameVersion;
                break;
        }

        this.credential = credential;

        ArrayList propertyList = new ArrayList();
        // Each job attribute is converted once here, and the result is placed first in the
        // property set of every request.
        foreach (DmsAttributeInfo attribute in dmsAttributes)
            propertyList.Add(Extensions.ToProperty(attribute));

        properties = (FdkServiceProperty[])propertyList.ToArray(typeof(FdkServiceProperty));
    }

  public virtual void SaveBackbone(string path)
  {
    string dosExtension = ".xml";

    FdkEctdConnectorPortClient service = CreateService();
    service.Open();

    try
    {
      ArrayList attributesList = new ArrayList();
      // The backbone is always named "index".
      attributesList.Add(new DmsAttributeInfo("object_name", new string[] { "index" }));
      attributesList.Add(new DmsAttributeInfo("a_content_type", new string[] { Convert(dosExtension) }));
      // The id the service returns is kept and passed with every SaveOutput call.
      backboneId = service.FdkSaveEctdBackboneMtom(version
                                                  ,GetProperties((DmsAttributeInfo[])attributesList.ToArray(typeof(DmsAttributeInfo))),
                                           System.IO.File.ReadAllBytes(path)
                                                  ,credential.docbase
                                                  ,credential
                                                  , null);
    }
    finally
    {
      service.Close();
    }
  }

  public virtual string SaveOutput(string path, string objectName, string link, string dosExtension, DmsAttributeInfo[] dmsAttributes)
  {
    // An index with an empty link returns an empty string without contacting the service.
    if (objectName == "index" && link == string.Empty) return string.Empty; // The index.xml can not have a link element.
    else
    {
      bool isTransformedToPdfFormat = false;
      // A .txt file is sent as "pdf" only when TransformTxttoPdfContentType parses as true; a
      // missing or unparsable value leaves ".txt". The "pdf" value then goes through the
      // repository lookup in Convert.
      if ((dosExtension == ".txt" && (bool.TryParse(ConfigurationManager.AppSettings["TransformTxttoPdfContentType"], out isTransformedToPdfFormat))) && isTransformedToPdfFormat)
      {
        dosExtension = transformTxtToPdfContentType;
      }
      FdkEctdConnectorPortClient service = CreateService();
      service.Open();

      try {
        // The caller's attributes are copied, then the object name, Link and content type are
        // added for this file.
        ArrayList attributesList = new ArrayList(dmsAttributes);
        attributesList.Add(new DmsAttributeInfo("object_name", new string[] { objectName }));
        attributesList.Add(new DmsAttributeInfo("Link", new string[] { link }));
        attributesList.Add(new DmsAttributeInfo("a_content_type", new string[] { Convert(dosExtension) }));

        return service.FdkSavePublishedOutputMtom(backboneId, version
                                                 ,GetProperties((DmsAttributeInfo[])attributesList.ToArray(typeof(DmsAttributeInfo))),
                                          System.IO.File.ReadAllBytes(path)
                                                 ,credential.docbase
                                                 , credential
                                                 ,null);
        }
        finally
        {
          service.Close();
        }
      }
    }

  private FdkServiceValueObject GetProperties(DmsAttributeInfo[] attributes)
  {
    // Base properties come first, followed by the attributes for this call.
    ArrayList tmpProperties = new ArrayList(properties);
    foreach (DmsAttributeInfo attribute in attributes)
      tmpProperties.Add(Extensions.ToProperty(attribute));

    return
      new FdkServiceValueObject
      {
        properties = (FdkServiceProperty[])tmpProperties.ToArray(typeof(FdkServiceProperty))
      };
  }

  private string Convert(string dosExtension)
  {
    if (dosExtension == ".xml" && xmlContentType != "Auto")
      return xmlContentType;
    else
    {
      using (var repository = ServiceHelper.Value.GetDmsMetaRepository())
      {
        // The first mapped content type wins; with no mapping the extension itself is sent, so
        // ".abc" is sent as ".abc".
        var types = repository.VolumeDosExt2ContentType(volume, dosExtension);
                if (types != null && types.Any())
                    return types[0];
                    return dosExtension;
            }
        }
  }

  private string GetMediaType(string dosExtension)
  {
    // Filled once from registry keys under the classes root that start with "." and have a Content
    // Type value; extensions not found fall back to DefaultMediaType.
    if (mediaTypes == null)
    {
      mediaTypes = new Hashtable();
      foreach (string keyName in Registry.ClassesRoot.GetSubKeyNames())
      {
        if (!keyName.StartsWith("."))
          continue;

            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName))
            {
                string value = (string)key.GetValue("Content Type");
                if (value != null) mediaTypes.Add(keyName, value);
                key.Close();
            }
        }
    }

    string mediaType = (string)mediaTypes[dosExtension];

    return mediaType == null ? DefaultMediaType : mediaType;
  }

  private string DefaultMediaType
  {
    get
    {
      if (defaultMediaType == null)
      {
        // The key is the full type name plus ".DefaultMediaType", for example
        // "VELTATIA.TRS.eCTD.Core.Base.Archive.Submission.DefaultMediaType".
        defaultMediaType = AppSettings.Get(String.Format("{0}.DefaultMediaType", typeof(Submission).FullName));
        if (defaultMediaType == null)
          defaultMediaType = "application/octet-stream";
      }

      return defaultMediaType;
    }
  }

    private FdkEctdConnectorPortClient CreateService()
    {

        System.ServiceModel.BasicHttpBinding basicHttpBinding = null;
        System.ServiceModel.EndpointAddress serviceURL = new System.ServiceModel.EndpointAddress(url);


        // The binding named "FdkEctdConnectorSoapBinding" came from app.config, which this runtime
        // does not read; the binding it fell back to is built directly.
        basicHttpBinding = new System.ServiceModel.BasicHttpBinding
        {
            MaxReceivedMessageSize = 64000000,
            MaxBufferSize = 64000000,
            MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom
        };


        // Only https URLs get transport security; any other URL uses plain HTTP.
        if (Uri.TryCreate(url, UriKind.Absolute, out var serviceUri) && serviceUri.Scheme == Uri.UriSchemeHttps)
        {
            basicHttpBinding.Security = new System.ServiceModel.BasicHttpSecurity
            {
                Mode = System.ServiceModel.BasicHttpSecurityMode.Transport
            };
        }

        FdkEctdConnectorPortClient fdkEctdConnectorPortClient = new FdkEctdConnectorPortClient(basicHttpBinding,serviceURL);


        return fdkEctdConnectorPortClient;
        
  }

    #region IDisposable Support

    private bool disposedValue = false;

    /// <summary>
    /// Only the cached media-type data is cleared, because each upload closes its own client.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                defaultMediaType = null;
                mediaTypes = null;
            }

            disposedValue = true;
        }
    }
    public virtual void Dispose()
    {
        Dispose(true);
    }

    #endregion
}
