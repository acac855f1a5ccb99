/*
 * Declares a subscription call that returns an Action delegate to the caller.
 */
using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface INotifier
    {
        Action Subscribe(string userName, int notificationType, bool sendEmailNotification = false);
    }
}
