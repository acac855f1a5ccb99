/*
 * Holds viewer settings in two different stores. UsePaging, PageSize and PageCutoff are instance
 * fields that XML serialization saves and restores. AutoFormat and PasteHeaders skip the instance
 * and read or write "Y"/"N" strings under a per-user registry key. One shared instance is exposed
 * through Current, which stays null until some caller assigns it.
 */
using System;
using Microsoft.Win32;
using System.Xml.Serialization;

namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities
{
    [Serializable()]
    public class AppState
    {
        /// <summary>
        /// These defaults apply to every new instance, and they remain after XML deserialization
        /// when the matching element is absent.
        /// </summary>
        private bool _usePaging = true;
        private int _pageSize = 10000;
        private int _pageCutoff = 10000;
        [XmlIgnore]
        private const string _kDefaultWorkspaceName = "SASViewer.sasuvw";

        public enum LPSMV
        {
            LPSMVNONE,
            LPSMVPERF,
            LPSMVSCALE
        }

        /// <summary>
        /// Opened once, when the type is first used. CreateSubKey returns the existing key if there
        /// is one, so stored values carry over between runs.
        /// </summary>
        public static RegistryKey RootKey = Registry.CurrentUser.CreateSubKey(@"Software\SAS Institute Inc.\SAS Universal Viewer");

        private static AppState _current = null;
        public static AppState Current
        {
            get { return _current;}
            set { _current = value; }
        }

        [XmlIgnore]
        public bool AutoFormat
        {
            // A missing value counts as "Y", which gives true. Any other stored text, or a value
            // that is not a string (the as cast yields null), gives false.
            get { return "Y".Equals(RootKey.GetValue("AutoFormat", "Y") as string, StringComparison.InvariantCultureIgnoreCase); }
            // Writes the value at once; nothing is held in the instance, so every AppState object
            // sees the same setting.
            set { RootKey.SetValue("AutoFormat", value ? "Y" : "N", RegistryValueKind.String); }
        }

        [XmlIgnore]
        public bool PasteHeaders
        {
            get { return "Y".Equals(RootKey.GetValue("PasteHeaders", "Y") as string, StringComparison.InvariantCultureIgnoreCase); }
            set { RootKey.SetValue("PasteHeaders", value ? "Y" : "N", RegistryValueKind.String); }
        }

        public bool UsePaging
        {
            get { return _usePaging; }
            set { _usePaging = value; }
        }

        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public int PageCutoff
        {
            get { return _pageCutoff; }
            set { _pageCutoff = value; }
        }
    }
}
