using System.Collections.Generic;
using System.Xml;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface.ValidationEngine
{
    /// <summary>
    /// A validation profile that can be read from XML files or from the database; Handle is its
    /// loaded XML document.
    /// </summary>
    public interface IProfile:IWCFObject<ValProfile>,INamedObject
    {
        string Region { get; set; }
        string Owner { get; set; }
        string Version { get; set; }
        string Language { get; set; }
        /// <summary>
        /// The profile this one builds on.
        /// </summary>
        string BaseProfileName { get; set; }
        IList<ICategory> Categories { get; set; }
        /// <summary>
        /// Rules switched off for this profile.
        /// </summary>
        IList<ISkippedRule> SkippedRules { get; set; }
        XmlDocument Handle { get; set; }
        /// <summary>
        /// Get xml profile documents from file
        /// </summary>
        /// <param name="regionName">the region name of the profile, if null, use all regions</param>
        /// <param name="version">the dtd version of the profile, if null, use all dtd versions</param>
        /// <returns></returns>
        IList<XmlDocument> GetProfileXmlDocuments(string regionName, string version);
        /// <summary>
        /// Get all profile xml documents from files using all regions and dtd versions
        /// </summary>
        /// <returns></returns>
        IList<XmlDocument> GetProfileXmlDocuments();

        void LoadXmlProfile(string fileName);
        /// <summary>
        /// With includeCategories false, the categories and their rules are not loaded.
        /// </summary>
        void LoadXmlProfile(XmlDocument xmlProfileDocument, bool includeCategories);
        /// <summary>
        /// Loads the default profile for this region and DTD version.
        /// </summary>
        void LoadDefaultXmlProfile(bool includeCategory, string regionName, string dtdVersion);
        
        /// <summary>
        /// Makes an empty profile to load into.
        /// </summary>
        IProfile CreateProfileInstance();
        /// <summary>
        /// The methods without Xml in their name read from the database; the GetXml ones read
        /// profile files.
        /// </summary>
        IList<IProfile> GetAllRegionalProfiles();
        IList<IProfile> GetProfiles(string region);
        IList<IProfile> GetProfilesByDtd(string region, string dtdVersion);
        IList<IProfile> GetProfilesByCriteriaVersion(string region, string criteriaVersion);
        IProfile GetProfile(long profileKey);
        IList<IProfile> GetXmlProfilesByRegion(string region);

        /// <summary>
        /// Get a list of profiles using region name and dtd version
        /// </summary>
        /// <param name="regionName">the region name of the profiles, if null, use all regions</param>
        /// <param name="dtdVersion">the dtd version of the profiles, if null, use all dtd versions</param>
        /// <returns></returns>
        IList<IProfile> GetXmlProfilesByDtd(string regionName, string dtdVersion);
        

        /// <summary>
        /// The overload without a region searches by profile name alone.
        /// </summary>
        IProfile GetXmlProfile(string region, string profileName, bool includeCategories);
        IProfile GetXmlProfile(string profileName, bool includeCategories);
        IList<IProfile> GetXmlProfilesByCriteriaVersion(string regionName, string criteriaVersion);
        IProfile GetProfileByName(string profileName);
        IProfile GetXmlProfileFromFileName(string profileFileName);
        /// <summary>
        /// Name of the default profile for this region and DTD version.
        /// </summary>
        string GetDefaultXmlProfileName(string regionName, string dtdVersion);

        /// <summary>
        /// Get xml profile from file
        /// </summary>
        /// <param name="fileName">the profile file name, e.g. pharmacoepidemiological.xml</param>
        /// <returns></returns>
        XmlDocument GetProfileXmlDocument(string fileName);
        /// <summary>
        /// Path of the profile index.
        /// </summary>
        string GetIndexPath();
        IList<IProfile> GetXmlProfilesByRegionAndVersion(string region, string regionVersion);
        IProfile GetPdfXmlProfile(string region, string profileName, bool includeCategories);
        /// <summary>
        /// PDF check settings for the given identifier.
        /// </summary>
        IPdfClassName GetPdfClassName(string fRSID);
		/// <summary>
		/// Latest PDF profile for this region and DTD version.
		/// </summary>
		IProfile GetLatestPdfXmlProfile(string region, string dtdVersion, bool includeCategories);
	}
}
