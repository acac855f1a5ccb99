/*
 * Turns progress reports into notifications for a user. Subscribing attaches a handler to a
 * Progress<T> and returns an action that detaches it. Each report then runs Notify, which the
 * derived Notifier implements by building a notification model and sending it with a PUT to
 * "Notification/notify".
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using System.Threading.Tasks;
using System.Net.Http;
using VELTATIA.TRS.Common.Core.Interface.Models;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public abstract class Notifier<T> : INotifier
    {
        private readonly Progress<T> progress;

        public Notifier(Progress<T> progress) => this.progress = progress;
        public Action Subscribe(string userName, int notificationType, bool sendEmailNotification = false)
        {
            // The handler is async, so the event does not wait for Notify and errors have to be
            // handled inside Notify.
            EventHandler<T> handler = async (s, e) => await Notify(userName, e, notificationType, sendEmailNotification);
            progress.ProgressChanged += handler;
            // The caller must invoke this to unsubscribe; until then every report keeps producing
            // notifications for this user.
            return () => progress.ProgressChanged -= handler;
        }

        protected abstract Task Notify(string userName, T message, int notificationType, bool sendEmailNotification);
    }

    public class Notifier : Notifier<(string message, Func<object> getExtraInformation)>
    {
        private readonly ApiRunner apiRunner;
        private readonly ILog log;

        public Notifier(Progress<(string message, Func<object> getExtraInformation)> progress
            , ApiRunner apiRunner
            , ILog log)
            : base(progress)
        {
            this.apiRunner = apiRunner;
            this.log = log;
        }

        protected override async Task Notify(string userName, (string message, Func<object> getExtraInformation) message, int notificationType, bool sendEmailNotification = false)
        {
            try
            {
                // The extra-information delegate runs at send time for each report. Any failure,
                // in that delegate or in the call, is logged and dropped.
                var model = new NotificationModel().Data2Model(userName, message.message, message.getExtraInformation(), notificationType);
                model.SendEmailNotification = sendEmailNotification;
                await apiRunner.RunAsync(hc => hc.PutAsync, "Notification/notify", model);
            }
            catch (Exception ex)
            {
                log.Error($"Notify failed. {userName}/{message.message}", ex);
            }
        }
    }

}
