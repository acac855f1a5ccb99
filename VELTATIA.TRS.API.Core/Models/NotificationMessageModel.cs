/*
 * Carries one notification message between the API and the INotificationMessage data interface.
 * ToModel builds a new model from a data record, ToDataModel copies a model's fields back onto a
 * record, and ToMessageModel turns a model into the lighter MessageModel. The conversion methods
 * are instance methods, yet ToModel and ToDataModel use only their arguments and ignore the
 * instance they are called on.
 */
using VELTATIA.TRS.Common.Core.Interface.NoticationMessage;

namespace VELTATIA.TRS.API.Core.Models
{
    public class NotificationMessageModel
    {
        public long NotificationMessageKey { get; set; }
        public string UserName { get; set; }
        public string Message { get; set; }
        public int Status { get; set; }
        public int Deleted { get; set; }
        public int MessageType { get; set; }
        public string CreateDate { get; set; }
        public int IsRead { get; set; }
        public string MessageText { get; set; }

        #region "Convert methods"
        /// <summary>
        /// CreateDate is turned into text by the record date's default ToString, so its format
        /// follows the current culture. IsRead and MessageText are copied as they are.
        /// </summary>
        public NotificationMessageModel ToModel(INotificationMessage notificationMessage)
        {
            return new NotificationMessageModel
            {
                NotificationMessageKey = notificationMessage.NotificationMessageKey,
                UserName = notificationMessage.UserName,
                Message = notificationMessage.Message,
                Status = notificationMessage.Status,
                Deleted = notificationMessage.Deleted,
                MessageType = notificationMessage.MessageType,
                CreateDate = notificationMessage.CreateDate.ToString(),
                MessageText = notificationMessage.MessageText,
                IsRead = notificationMessage.IsRead,
            };
        }

        /// <summary>
        /// Writes onto the first argument and reads from the second, so the parameter names are the
        /// reverse of their roles. Every field is copied except CreateDate, which is stamped with
        /// the local current time rather than taken from the model's string.
        /// </summary>
        public void ToDataModel(INotificationMessage notificationMessageModel, NotificationMessageModel notificationMessage)
        {
            notificationMessageModel.NotificationMessageKey = notificationMessage.NotificationMessageKey;
            notificationMessageModel.UserName = notificationMessage.UserName;
            notificationMessageModel.Message = notificationMessage.Message;
            notificationMessageModel.Status = notificationMessage.Status;
            notificationMessageModel.Deleted = notificationMessage.Deleted;
            notificationMessageModel.MessageType = notificationMessage.MessageType;
            notificationMessageModel.CreateDate = System.DateTime.Now;
            notificationMessageModel.MessageText = notificationMessage.MessageText;
            notificationMessageModel.IsRead = notificationMessage.IsRead;
        }

        /// <summary>
        /// MessageType is passed as its number written as text, e.g. 3 becomes "3". MessageModel's
        /// constructor still supplies a fresh Clientuniqueid and a default Date.
        /// </summary>
        public MessageModel ToMessageModel()
        {
            return new MessageModel
            {
                UserName = UserName,
                Message = Message,
                Type = MessageType.ToString()
            };
            
        }
        #endregion
    }
}
