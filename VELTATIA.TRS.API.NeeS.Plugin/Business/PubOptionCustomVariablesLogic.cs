using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PubOptionCustomVariablesLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public PubOptionCustomVariablesLogic()
        {
        }

        public async Task<List<PubOptionCustomVariablesItemModel>> GetCustomVariablesData(IPublication publication)
        {
            List<PubOptionCustomVariablesItemModel> listCustomVariables = new List<PubOptionCustomVariablesItemModel>();
            PubOptionCustomVariablesItemModel customVariable = new PubOptionCustomVariablesItemModel();
            
            foreach (System.Collections.DictionaryEntry item in publication.CustomVars)
            {
                customVariable = new PubOptionCustomVariablesItemModel(item.Key.ToString(), item.Value.ToString());
                listCustomVariables.Add(customVariable);
            }
           
            return await Task.FromResult(listCustomVariables);
        }

        public void SaveCustomVariables(ref IPublication publication, PubOptionCustomVariablesModel customVariables)
        {
            var customVariable = customVariables.CustomVariables.Count > 0 ? customVariables.CustomVariables.First() : null;

            if (customVariable == null)
            {
                return;
            }

            switch (customVariables.ActionType)
            {
                case ActionTypePublisher.Add:
                    if (!publication.CustomVars.Contains(customVariable.ID))
                    {
                        publication.CustomVars.Add(customVariable.ID, customVariable.Name);
                    }
                    break;
                case ActionTypePublisher.Modified:
                    publication.CustomVars.Remove(customVariable.IDOld);
                    publication.CustomVars.Add(customVariable.ID, customVariable.Name);
                    break;
                case ActionTypePublisher.Delete:
                    publication.CustomVars.Remove(customVariable.ID);
                    break;
                default:
                    break;
            }        
        }
    }
}
