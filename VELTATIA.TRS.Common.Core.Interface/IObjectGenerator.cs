using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// a factory interface for all business objects.
    /// </summary>
    public interface IObjectGenerator
    {
        /// <summary>
        /// Get the leaf info
        /// </summary>
        /// <param name="leafId">leaf id</param>
        /// <returns>Leaf object</returns>
        ILeafObject GetLeafInfo(long leafId);

        /// <summary>
        /// Get collection of all ectd templates regardless of their CATEGORY is Neutral or N/A.
        /// </summary>
        IEnumerable<IEctdTemplate> GetAllEctdTemplates();

        /// <summary>
        /// Get the ectd templates for the given template category
        /// </summary>
        /// <param name="category">template category</param>
        /// <param name="type">ectd template type - variable is ectdTemplateTyp</param>
        /// <param name="version">XSLT version</param>
        IEctdTemplate ResolveEctdTemplate(string category, string type, string version);

        /// <summary>
        /// Get collection of all ectd templates by category regardless of their CATEGORY is Neutral or N/A.
        /// </summary>
        IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory(string category);

        /// <summary>
        /// /// Get the ectd template for the given sql data row
        /// </summary>
        /// <param name="row">sql query</param>
        IEctdTemplate ResolveEctdTemplate(DataRow row);
        
        /// <summary>
        /// Gets an IList<string> of all the strings stored in a subsections configuration file
        /// </summary>
        /// <param name="region">Region</param>
        /// <returns>IList<string> containing all the strings</returns>
        IList<string> GetDtdInfos(string region);

        /// <summary>
        /// Returns a IList<string> of all the versions which are Valid versions for a subsection
        /// removes Non Valid versions from strings found in the GetDtdInfos() method
        /// </summary>
        IList<string> GetDtdInfosValid(string region);

        /// <summary>
        /// Gets a list of lists containing all the versions for each possible region
        /// IList<string> element[0] = region eg EU
        /// IList<string> element[1] = version eg 2.0.3
        /// </summary>
        IDictionary<string , IList<string>> GetRegionDtdInfos();

        /// <summary>
        /// Gets a matching configuration object for the given subsection --> just Configuration
        /// Configuration containes all keys like below
        /// MD107 --> for EU 2.0.3
        /// MD102 --> For JPJa 4.2
        /// </summary>
        System.Configuration.Configuration GetConfiguration(string region , string version);

        /// <summary>
        /// Returns the ICH Configuration Object based on ICH Version passed. This configuration object
        /// contains all the ICH metadata.
        /// </summary>
        System.Configuration.Configuration GetIchConfiguration(string version);

        /// <summary>
        /// Picks the validation profile for a region and DTD version pair, the same key
        /// GetConfiguration takes.
        /// </summary>
        ValidationEngine.IProfile ResolveValidationProfile(string region , string version);

        /// <summary>
        /// Resource table for a region and version; the type is a non-generic Hashtable, so callers
        /// must cast the values.
        /// </summary>
        Hashtable GetResources(string region , string version);
        /// <summary>
        /// Reads one key from the region and version configuration and returns defaultValue when it
        /// is not found.
        /// </summary>
        string GetSpecificConfiguration(string configurationKey, string region, string version, string defaultValue);
    }
}
