/*
 * Reads the agent's XML configuration from the path in AgentSettings once and caches it in a
 * static instance that every Configuration object shares. Write saves that cached instance back to
 * the same path, so call Read first, directly or through Schemas. Schemas and GetSchema read
 * through the cache, while ReadXmlSchema reads a separate schema file each time it is called.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using VELTATIA.TRS.Common.Configuration.Base.eCTD;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Logic.Static;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Configuration.Base
{
  public class Configuration
  {
    #region Singleton

    private static Configuration Default { get; set; }
    public Configuration Read()
    {
      // Only the first call reads the file. Later calls from any instance get the same object, so
      // later edits to the file are not seen.
      if (Default == null)
      {
        using (StreamReader stream = new StreamReader(AgentSettings.Default.ConfigurationPath))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
          Default = (Configuration)serializer.Deserialize(stream);
        }
      }
      return Default;
    }

    public void Write()
    {
      using (var stream = new StreamWriter(AgentSettings.Default.ConfigurationPath))
      {
        var serializer = new XmlSerializer(typeof(Configuration));
        serializer.Serialize(stream, Default);
      }
    }

    #endregion

    #region Properties

    public Schema[] SchemaCollection = null;

    #endregion //Properties

    #region Utilities

    public Schema[] Schemas
    {
      get
      {
        var schemas = Read().SchemaCollection;
        // An empty array instead of null lets GetSchema loop without a null check.
        if (schemas == null) return new Schema[] { };
        return schemas;
      }
    }

    /// <summary>
    /// Returns the first schema whose name and version both pass StringHelper.Equals, or null when
    /// none matches.
    /// </summary>
    public Schema GetSchema(string name, string version)
    {
      foreach (var schema in Schemas)
      {
        if (!StringHelper.Equals(schema.Name, name, true, true, true))
        {
          continue;
        }
        if (!StringHelper.Equals(schema.Version, version, true, true, true))
        {
          continue;
        }
        return schema;
      }
      return null;
    }

    protected virtual string FileName
    {
      get
      {
        // The main module path is looked up once and kept in _fileName.
        if (_fileName == null)
        {
          Process p = Process.GetCurrentProcess();
          _fileName = p.MainModule.FileName;
        }
        return _fileName;
      }
    }

    protected string _fileName = null;




    public ISchema[] ReadXmlSchema(string path)
    {
      using (TextReader reader = new StreamReader(path))
      {
        XmlSerializer serializer = StaticMethods.GetSerializer<VELTATIA.TRS.Common.Configuration.Base.eCTD.Schemas>("Schemas", null);
        // Returns null when StaticMethods provides no serializer for the "Schemas" root.
        if (serializer != null)
        {
          ISchema[] configuration = ((VELTATIA.TRS.Common.Configuration.Base.eCTD.Schemas)(serializer.Deserialize(reader))).SchemaCollection;
          return configuration;
        }
        return null;
      }
    }
    #endregion //Utilities
  }
}
