/*
 * Bundles a list of custom variable items with an ActionTypePublisher value and an IsChange flag.
 * The full constructor stores the list reference itself, so later changes to that list are seen
 * through CustomVariables.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubOptionCustomVariablesModel
    {
        public List<PubOptionCustomVariablesItemModel> CustomVariables { get; set; }
        public ActionTypePublisher ActionType { get; set; }
        public bool IsChange { get; set; }

        public PubOptionCustomVariablesModel(List<PubOptionCustomVariablesItemModel> customVariables, ActionTypePublisher actionType, bool isChange)
        {
            CustomVariables = customVariables;
            IsChange = isChange;
            ActionType = actionType;
        }

        public PubOptionCustomVariablesModel()
        {
        }
    }


}
