/*
 * Holds the cache settings: comparison mode, size limit, on/off flag, highlight colour, repository
 * folder and custom metadata options. Defaults sit on the fields and properties, and the two
 * custom metadata properties let an app setting of the same name win on every read.
 */
using System;
using System.Configuration;
using System.Drawing;
using VELTATIA.TRS.Common.Win.IO;

namespace VELTATIA.TRS.DMS.Cache.Logic
{
    /// <summary>
    /// Modes for judging whether a cached copy matches, built from metadata and an MD5 checksum;
    /// Meta is the default chosen below.
    /// </summary>
    public enum CompareCondition
    {
        MetaAndMD5,
        MetaOrMD5,
        Meta,
        MD5
    }

    public class Configuration
    {
        private string _repositoryPath = null;
        private bool _customMetadataEnabled = true;
        private string _customMetadata = "i_vstamp";
        
        public CompareCondition CompareCondition { get; set; } = CompareCondition.Meta;

        /// <summary>
        /// Limit in bytes: 500 × 1024 × 1024 = 524,288,000.
        /// </summary>
        public long MaxSize { get; set; } = 500 * 1024 * 1024;

        public bool Enabled { get; set; } = true;
        public string HighlightColor { get; set; } = Color.Green.Name;

        public string RepositoryPath
        {
            get { return _repositoryPath; }

            set
            {
                // The folder is ensured before the field is set, so if Directory.CreateDirectory
                // throws, the previous path stays in place.
                if (!Directory.Exists(value))
                {
                    Directory.CreateDirectory(value);
                }

                _repositoryPath = value;
            }
        }

        public bool CustomMetadataEnabled
        {
            get
            {
                // When the key is present, its value is parsed, stored in the field and returned,
                // replacing anything assigned through the setter; Convert.ToBoolean throws for
                // text other than true or false.
                if (ConfigurationManager.AppSettings["CustomMetadataEnabled"] != null)
                {
                    return _customMetadataEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings.Get("CustomMetadataEnabled"));
                }
                else
                    return _customMetadataEnabled;
            }

            set => _customMetadataEnabled = value;
        }

        public string CustomMetadata
        {
            get
            {
                // Same rule as CustomMetadataEnabled: a present app setting overwrites the field
                // on each read.
                if(ConfigurationManager.AppSettings["CustomMetadata"] != null)
                {                  
                    return _customMetadata= ConfigurationManager.AppSettings.Get("CustomMetadata");                   
                }
                else
                    return _customMetadata;
            }

            set => _customMetadata = value;
        }
    }
}
