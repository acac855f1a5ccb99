/*
 * Reads the supported UI languages from the "SupportedLanguages" configuration section, building
 * one model per child entry from the child's key and its "Text" value. Any failure is logged and
 * yields an empty list.
 */
using VELTATIA.TRS.API.Core.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.API.Core.Business
{
    public class LanguageBusiness
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IConfiguration> GetConfiguration { get; set; }

        public IList<LanguageModel> GetSupportedLanguages()
        {
            IList<LanguageModel> languages = new List<LanguageModel>();
            // One instance is reused only to call Data2Model for every entry.
            LanguageModel model = new LanguageModel();

            try
            {
                // A missing section has no children and gives an empty list; a null configuration
                // makes the loop throw, which the catch turns into an empty list.
                var listLanguages = GetConfiguration()?.GetSection("SupportedLanguages").GetChildren();
                foreach (var item in listLanguages)
                {
                    languages.Add(model.Data2Model(item.Key, item.GetSection("Text").Value));
                }

            }
            catch (Exception ex)
            {
                Log.Error("GetSupportedLanguages throw exception", ex);
                // Replaces any partly filled list so a failure midway returns nothing rather than
                // a partial set.
                languages = new List<LanguageModel>();
            }
            

            return languages;
        }       
    }
}
