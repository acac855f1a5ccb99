/*
 * Sends agent notifications by two routes. Dossier registration pushes a message directly to a
 * configured notification group through a NotificationService. Submission registration instead
 * builds a templated queue item and hands it to the dossier service. Both routes read the group id
 * from the same administration config key and stop with a warning when it is missing, non-numeric
 * or not positive. The direct route depends on Login, which authenticates at most once per
 * instance and caches the outcome in two flags. Exceptions inside the try blocks are logged and
 * not rethrown.
 */
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Common.Service;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    internal class NotificationBusiness
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NotificationBusiness));
        /// <summary>
        /// Notification type code passed with every direct group push.
        /// </summary>
        private const int SystemAlertNotificationType = 2;

        private NotificationService _notificationService;
        /// <summary>
        /// Together with _loggedIn this memoizes the single login attempt; once it is true,
        /// _loggedIn is returned unchanged for the rest of the instance's life.
        /// </summary>
        private bool _loginAttempted;
        private bool _loggedIn;
        public NotificationBusiness(TrsVwrUser currentUser)
        {

        }

        public void NotifyDossierRegistered(Entity.DossierView.Dossier dossier)
        {
            // A null dossier produces no notification and no log entry.
            if (dossier == null)
            {
                return;
            }
            string subject = "Dossier registered";
            string message = string.Format("Dossier '{0}' has been registered.", dossier.Name);
            Push(message, subject);
        }

        public void NotifySubmissionRegistered(EctdApplication dossier, Submission submission, TrsVwrUser trsVwrUser, bool isCachingAction=false)
        {
            // Wraps the one sequence number in an array so the shared enqueue path, which
            // deduplicates and sorts, handles it; a null submission throws here, outside any try
            // block.
            EnqueueNewSubmissionDossierNotification(dossier, new[] { submission.SequenceNumber }, trsVwrUser);
        }

        private void EnqueueNewSubmissionDossierNotification(EctdApplication dossier, IEnumerable<string> sequenceNumbers, TrsVwrUser trsVwrUser)
        {
            // Null input becomes empty, blank entries are dropped, and the rest are trimmed,
            // deduplicated ignoring case, then sorted; for example {" 0002", "0001", "0001 ", ""}
            // yields {"0001", "0002"}.
            List<string> distinctSequenceNumbers = (sequenceNumbers ?? Enumerable.Empty<string>())
                .Where(sequence => !string.IsNullOrWhiteSpace(sequence))
                .Select(sequence => sequence.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(sequence => sequence)
                .ToList();

            // Without a positive dossier key and at least one sequence there is nothing to report,
            // so these cases return silently before any service is resolved.
            if (dossier == null || dossier.DossierKey <= 0 || distinctSequenceNumbers.Count == 0)
            {
                return;
            }

            try
            {
                Administration.Service.Contract.IAdministrationService administrationService =
                    Plugin.DIContainerAccess.Instance.Resolve<Administration.Service.Contract.IAdministrationService>();
                Entity.ConfigEntity configEntity = administrationService.GetConfigsByKeyName("VELTATIA.TaskManagement.Notification.NewSequenceGroup");
                long ecoGroupId;
                // TryParse fails on null, so a missing config entry, an unparsable value and a
                // non-positive value all end here.
                if (!long.TryParse(configEntity?.ConfigValue, out ecoGroupId) || ecoGroupId <= 0)
                {
                    _log.Warn("Skip new submission notification because VELTATIA.TaskManagement.Notification.NewSequenceGroup is missing or invalid.");
                    return;
                }

                // Supplies the placeholders rendered into the message below; the sequences appear
                // one per line.
                TaskAlertTemplateContext templateContext = new TaskAlertTemplateContext
                {
                    DossierName = dossier.Name,
                    NewSubmissionCount = distinctSequenceNumbers.Count.ToString(),
                    SequenceList = string.Join(Environment.NewLine, distinctSequenceNumbers),
                    DossierUrl = string.Empty
                };

                // Because the list is sorted and deduplicated, the same set of sequences yields
                // the same DedupKey whatever order it arrived in; for example, dossier 42 with
                // 0002 and 0001 gives NewSubmissionDossier:42:0001,0002.
                Ectd.Entity.TaskManagement.TaskNotificationQueueItem queueItem =
                    new Ectd.Entity.TaskManagement.TaskNotificationQueueItem
                    {
                        EventType = Ectd.Entity.TaskManagement.TaskNotificationEventType.NewSubmission,
                        NotificationType = Ectd.Entity.TaskManagement.TaskNotificationType.EcoGroup,
                        TaskId = dossier.DossierKey,
                        RecipientUserName = string.Format("group:{0}", ecoGroupId),
                        Message = TaskAlertTemplateService.Instance.Render("noti-new-submission-dossier", templateContext),
                        ExecuteAt = DateTime.Now,
                        Status = Ectd.Entity.TaskManagement.TaskNotificationQueueStatus.Pending,
                        AttemptCount = 0,
                        DedupKey = string.Format("NewSubmissionDossier:{0}:{1}", dossier.DossierKey, string.Join(",", distinctSequenceNumbers)),
                        CreatedBy = trsVwrUser?.Name ?? Environment.MachineName,
                        UpdatedBy = trsVwrUser?.Name ?? Environment.MachineName
                    };

                Dossier.Service.Contract.IDossierService dossierService =
                    Plugin.DIContainerAccess.Instance.Resolve<Dossier.Service.Contract.IDossierService>();
                // Reached only after the group id check and the rendering succeed; an exception
                // from service resolution, rendering or this call is logged below.
                dossierService.UpsertTaskNotificationQueue(queueItem);
            }
            catch (Exception ex)
            {
                // dossier is non-null here because the null case returned before the try block.
                _log.Error(string.Format("Failed to enqueue new submission notification for dossier {0}.", dossier.DossierKey), ex);
            }
        }

        private void Push(string message, string subject, bool notifywithemail=false)
        {
            try
            {
                // Login runs before the config lookup, so a failed or unconfigured login skips the
                // push even when the group id is valid.
                if (!Login())
                {
                    return;
                }

                Administration.Service.Contract.IAdministrationService administrationService =
                    Plugin.DIContainerAccess.Instance.Resolve<Administration.Service.Contract.IAdministrationService>();
                Entity.ConfigEntity configEntity = administrationService.GetConfigsByKeyName("VELTATIA.TaskManagement.Notification.NewSequenceGroup");
                long ecoGroupId;
                if (!long.TryParse(configEntity?.ConfigValue, out ecoGroupId) || ecoGroupId <= 0)
                {
                    _log.Warn("Skip new submission notification because VELTATIA.TaskManagement.Notification.NewSequenceGroup is missing or invalid.");
                    return;
                }

                // _notificationService is non-null here because Login returns true only after
                // assigning it.
                _notificationService.PushMessageToGroup(ecoGroupId, message, SystemAlertNotificationType, subject, notifywithemail);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to push agent notification.", ex);
            }
        }

        private bool Login()
        {
            // These settings are read on every call, but only the first call acts on them.
            string iqhost = ConfigurationManager.AppSettings["WebAPI.Host"];
            string userName = ConfigurationManager.AppSettings["Notification.UserName"];
            string password = ConfigurationManager.AppSettings["Notification.Password"];
            if (_loginAttempted)
            {
                return _loggedIn;
            }

            // The flag is set before validation, so missing settings or a failed login are
            // remembered and never retried by this instance; if NotificationService.Login throws,
            // _loggedIn stays false and the exception reaches Push's catch.
            _loginAttempted = true;
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(iqhost))
            {
                _log.Debug("Skip agent notification because notification user, password or host is not configured.");
                return false;
            }

            _notificationService = new NotificationService(userName, password, iqhost);
            _loggedIn = _notificationService.Login();
            return _loggedIn;
        }
    }
}
