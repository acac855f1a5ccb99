using System.Collections.Generic;
using System.Threading;
using log4net;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// The eCTD database connections (eCTD XPress databases the viewer reads dossiers from), kept
    /// through the administration service. A cancelled request changes nothing.
    /// </summary>
    public class EctdConnectionBusiness
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(EctdConnectionBusiness));

        public bool DeleteConnection(int connectionKey, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e => e.DeleteEctdConnection(connectionKey));
        }

        /// <summary>
        /// The administration service throws when another connection already has the name.
        /// </summary>
        public bool UpdateConnection(EctdConnection connection, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
            {
                e.CheckExistingEctdConnection(connection);
                return e.UpdateEctdConnection(connection);
            });
        }

        public bool InsertConnection(EctdConnection connection, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
            {
                e.CheckExistingEctdConnection(connection);
                var inserted = e.InsertEctdConnection(connection);
                if (!inserted)
                {
                    _log.Warn($"The connection '{connection.Name}' was not added.");
                }
                return inserted;
            });
        }

        /// <summary>
        /// The connections to databases of one type (a DatabaseType value), disabled ones too when
        /// isAll is set.
        /// </summary>
        public List<EctdConnection> GetEctdConnections(int connectionType, bool isAll)
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<EctdConnection>>(e =>
                e.GetAllUnDeletedConnections((DatabaseType)connectionType, isAll));
        }
    }
}
