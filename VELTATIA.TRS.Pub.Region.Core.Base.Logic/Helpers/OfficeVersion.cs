/*
 * Finds which supported Office releases (14.0, 15.0, 16.0) are installed by probing the
 * local-machine registry for each product's InstallRoot key, and maps them to OfficeType values.
 * The version properties call GetOfficeType, which probes every supported release, records each
 * found install folder by OfficeType in a per-product path table, and then picks the configured
 * preferred release or else the newest one found. The result is kept in one field, so later
 * property reads skip the registry. WordVersionEXEPath reads WordVersion first, which fills the
 * Word path table, and then builds the executable path from it.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using log4net;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using Microsoft.Win32;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers 
{
    public class OfficeVersion : IOfficeVersion
    {
        public readonly string DefaultWordExe = "winword.exe";
        public readonly string DefaultExcelExe = "excel.exe";
        public readonly string DefaultPowerPointExe = "POWERPNT.exe";
        //we need this to be ordered alphabetically
        private readonly ListDictionary OfficeSupports = new ListDictionary { { "14.0", "2010" }, { "15.0", "2013" }, { "16.0", "2016" } };

        private readonly ILog Logger = LogManager.GetLogger(typeof(OfficeVersion));
        private readonly ListDictionary WordVersionPaths = new ListDictionary();
        private readonly ListDictionary ExcelVersionPaths = new ListDictionary();
        private readonly ListDictionary PptVersionPaths = new ListDictionary();
        /// <summary>
        /// None means no lookup has finished yet. Any other value is returned by GetOfficeType
        /// without a new registry scan, including Unknown from a search that found nothing.
        /// </summary>
        private OfficeType _pptVersion = OfficeType.None;
        
        /// <summary>
        /// versions maps a release key such as "15.0" to its OfficeType, and the method returns
        /// Unknown when that map is empty and no preferred version matches.
        /// </summary>
        private OfficeType GetPreferredOfficeVersion( ListDictionary versions )
        {
            var cr = new ConfigRetrievalHelper();
            string version = cr.GetStringConfig( "PreferredOfficeVersion" );
            // The configured value must match a release key such as "16.0", not a year name such
            // as "2016".
            if (version != null && versions.Contains( version ))
            {
                return (OfficeType)versions[ version ];
            }
            else
            {
                if(!string.IsNullOrEmpty( version )) Logger.Warn( "Preferred version doesn't exist. Retrieving most recent office version" );
                string[] keys = new string[OfficeSupports.Count];
                OfficeSupports.Keys.CopyTo( keys, 0 );
                // This relies on OfficeSupports keeping its insertion order. For example, with
                // "14.0" and "15.0" found and no usable preference, i=2 ("16.0") is skipped and
                // i=1 returns Office2013.
                for (int i = OfficeSupports.Count - 1; i >= 0; i--) //will be working from alphabetically last which is latest (e.g. 15.0 > 14.0)
                {
                    if (versions.Contains( keys[i] ))
                    {
                        return (OfficeType)versions[ keys[ i ] ];
                    }
                }
            }
            return OfficeType.Unknown;
        }

        public OfficeType WordVersion
        {
            get { return GetOfficeType( "Word" ); }
        }

        public OfficeType GetOfficeTypeFromName( string name )
        {
            switch (name)
            {
                case "2010":
                    return OfficeType.Office2010;
                case "2013":
                    return OfficeType.Office2013;
                case "2016":
                    return OfficeType.Office2016;
                default:
                    return OfficeType.Unknown;
            }
        }

        public string WordVersionEXEPath
        {
            get
            {
                // Reading WordVersion runs the lookup that fills WordVersionPaths, keyed by the
                // chosen OfficeType, and the stored value is the InstallRoot folder.
                if ( WordVersionPaths.Contains( WordVersion ) )
                {
                    //could use reflection but there will no doubt be other future versions that might change this
                    string fullFile = WordVersionPaths[ WordVersion ].ToString();
                    fullFile = Path.Combine( fullFile, DefaultWordExe );
                    if ( File.Exists( fullFile ) ) return fullFile;
                }
                return DefaultWordExe; //this will work using the windows search path
            }
        }

        public OfficeType ExcelVersion
        {
            get { return GetOfficeType( "Excel" ); }
        }

        public OfficeType PowerPointVersion
        {
            get { return GetOfficeType( "PowerPoint" ); }
        }

        private RegistryKey GetRegistryKey(string officeNumber, string productName)
        {
            string arch = "";
            RegistryKey key = null;

            // The 32-bit view is tried first, so when both views hold the key, the 32-bit one is
            // returned and logged.
            using (RegistryKey hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                key =
                  hklm32.OpenSubKey( $@"SOFTWARE\Microsoft\Office\{officeNumber}\{productName}\InstallRoot" );
                if ( key != null )
                {
                    arch = "32-bit";
                }
            }
            if ( key == null )
            {
                using ( RegistryKey hklm64 = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 ) )
                {
                    key =
                      hklm64.OpenSubKey( $@"SOFTWARE\Microsoft\Office\{officeNumber}\{productName}\InstallRoot" );

                    if ( key != null )
                    {
                        arch = "64-bit";
                    }
                }
            }

            Logger.Debug( key == null
                ? $"No office {productName} version {officeNumber} installed"
                : $"Found microsoft office {productName} version {officeNumber} installed in {arch}" );

            // The caller gets an open subkey, or null when neither registry view has it.
            return key;
        }

        private OfficeType GetOfficeType(string productName)
        {
            try
            {
                if ( _pptVersion != OfficeType.None )
                    return
                        _pptVersion ;  //this is to avoid restricted permissions registrykey security exception being thrown when repeatedly opening the registry subkeys
                ListDictionary versions = new ListDictionary();
                foreach ( string o in OfficeSupports.Keys )
                {
                    RegistryKey officeKey = GetRegistryKey( o, productName );
                    if ( officeKey != null )
                    {
                        OfficeType offVersion = GetOfficeTypeFromName( OfficeSupports[o].ToString() );
                        versions.Add( o, offVersion );                        
                        // Any product name other than "Word" or "Excel" falls through to the
                        // PowerPoint table.
                        ListDictionary versionPaths = productName == "Word" ? WordVersionPaths : productName == "Excel" ? ExcelVersionPaths : PptVersionPaths;
                        // Only the install folder is stored here, and the executable name is
                        // joined later, as in WordVersionEXEPath.
                        versionPaths[ offVersion ] = officeKey.GetValue( "Path" );
                   }
                }
                
                _pptVersion = GetPreferredOfficeVersion( versions );

                return _pptVersion;
            }
            catch ( Exception ex )
            {
                // An exception returns Unknown without storing it in _pptVersion, so the next call
                // scans the registry again.
                Logger.Error( "An error occurred while retrieving the office version", ex );
                return OfficeType.Unknown;
            }
        }
    }
}
