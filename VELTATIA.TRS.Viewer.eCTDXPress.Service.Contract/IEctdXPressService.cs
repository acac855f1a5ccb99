/*
 * Contract for reading an eCTDXPress application into the viewer and for sending leaf status
 * updates back, always through a given eCTDXPress connection.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.eCTDXPress.Service.Contract
{
    public interface IEctdXPressService
    {
        /// <summary>Whether the dossier of this eCTDXPress connection is edited in eCTDXPress itself.</summary>
        bool IsIntegrationMode(EctdConnection connection);

        EctdApplication GetApplication(EctdConnection connection, EctdApplication application, EctdProcessMode mode, string leafId, string langCode,
            string expandNodeName, bool useCache, ReadModeType readMode = ReadModeType.Full);

        /// <summary>
        /// The result tells whether eCTDXPress accepted the new leaf statuses.
        /// </summary>
        bool UpdateLeavesStatus(EctdConnection connection, long applicationKey, long submissionKey, List<UpdateLeafStatus> leaves);
    }
}
