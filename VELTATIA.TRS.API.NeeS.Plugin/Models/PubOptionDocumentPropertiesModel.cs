/*
 * Groups two SortedList property tables, one for DMS properties and one for PDF properties, with
 * an action type and a change flag. Only a four-argument constructor is declared, so every
 * instance is built with all four values supplied.
 */
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubOptionDocumentPropertiesModel
    {
        public bool IsChange { get; set; }
        public ActionTypePublisher ActionType { get; set; }

        public SortedList VolDMSProperties { get; set; }
        public SortedList VolPDFProperties { get; set; }

        public PubOptionDocumentPropertiesModel(SortedList volDMSProperties, SortedList volPDFProperties, ActionTypePublisher actionType, bool isChange)
        {
            IsChange = isChange;
            ActionType = actionType;
            VolPDFProperties = volPDFProperties;
            VolDMSProperties = volDMSProperties; 
        }
    }
}
