/*
 * Column definition with a name and a display title.
 */
using System;

namespace VELTATIA.TRS.API.Core.Models
{
    public class LicenseInformationColumnModel
    {
        public string Name { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Derives Name by removing spaces and lowercasing, so "Data Manager" gives "datamanager"
        /// while Title keeps the original text; a null productName throws.
        /// </summary>
        public LicenseInformationColumnModel(string productName)
        {
            Name = productName.Replace(" ", "").ToLower();
            Title = productName;
        }

        public LicenseInformationColumnModel(string name,string title)
        {
            Name = name;
            Title = title;
        }

        public LicenseInformationColumnModel()
        {
        }
    }
}
