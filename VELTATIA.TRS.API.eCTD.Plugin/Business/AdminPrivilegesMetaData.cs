/*
 * Asks the framework, for one path, whether each listed metadata name may be edited, and returns
 * the answers as a JSON object mapping each name to true or false.
 */
using VELTATIA.TRS.eCTD.Core.Base;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
#pragma warning disable 618
using Unity;
using Unity.Lifetime;
using Unity.Injection;
using LogManager = log4net.LogManager;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public  class AdminPrivilegesMetaData : IDisposable 
    {
        [Dependency]
        public Func<FrameworkCommon> EctdFrameworkCommon { get; set; }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<string> CanEditMetadata(string path, string[] metadataNames)
        {
            Dictionary<string, bool> dic = new Dictionary<string, bool>();
            // The injected factory is invoked once per call, and that one instance answers every
            // name in the array.
            var frameworkCommon = EctdFrameworkCommon.Invoke();
            foreach (var t in metadataNames)
            {
                var result = frameworkCommon.CanEditMetadata(path, t);
                // Dictionary.Add throws ArgumentException if the same metadata name appears twice
                // in the input.
                dic.Add(t, result);
            }
            // Task.FromResult wraps an already computed string, so the await completes at once and
            // all the work above runs synchronously.
            return await Task.FromResult(JsonConvert.SerializeObject(dic));
        }

        public void Dispose()
        {

        }
    }
}
