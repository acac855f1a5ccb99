/*
 * A notification-message business object whose properties all read and write an underlying data
 * record, DataModel. It persists that record through a lazily resolved repository and runs list
 * and count queries through a second lazily resolved repository. The repositories and the factory
 * for new message objects come in through Unity property injection. Each repository is resolved
 * from its factory on first use and then cached for the object's lifetime. Query results are
 * turned into new message objects, each wrapping a record mapped from one DataRow.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface.NoticationMessage;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.NoticationMessage
{
    public class NotificationMessage : NameObject, INotificationMessage
    {
        #region Dependecy Injection

        /// <summary>
        /// Cached result of GetDBNotificationMessageRepository, filled on first access of
        /// DBNotificationMessageRepository. The DB methods use it.
        /// </summary>
        private IDBNotificationMessageRepository _dbNotificationMessageRepository;

        /// <summary>
        /// Cached result of GetIDBNotificationMessageRepositoryRepository. The business-logic
        /// queries use it.
        /// </summary>
        private IDBNotificationMessageRepository _dbIDBNotificationMessageRepositoryRepository;

        /// <summary>
        /// ServiceHelper - Dependency Injection
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IDBNotificationMessageRepository> GetDBNotificationMessageRepository { get; set; }

        /// <summary>
        /// DBNotificationMessageRepository - Dependency Injection
        /// </summary>
        protected IDBNotificationMessageRepository DBNotificationMessageRepository
        {
            get
            {
                // Stays null while no factory is injected, so the DB methods need the dependency
                // set first. Once it is resolved, later factory changes are ignored.
                if (_dbNotificationMessageRepository == null && GetDBNotificationMessageRepository != null)
                {
                    _dbNotificationMessageRepository = GetDBNotificationMessageRepository.Invoke();
                }
                return _dbNotificationMessageRepository;
            }
        }

        /// <summary>
        /// IDBNotificationMessageRepositoryRepository - Dependency Injection
        /// </summary>
        [Dependency]
        public Func<IDBNotificationMessageRepository> GetIDBNotificationMessageRepositoryRepository { get; set; }

        /// <summary>
        /// DBIDBNotificationMessageRepositoryRepository - Dependency Injection
        /// </summary>
        protected IDBNotificationMessageRepository DBIDBNotificationMessageRepositoryRepository
        {
            get
            {
                // The same lazy rule applies: resolved once from its factory, and null while the
                // factory is unset.
                if (_dbIDBNotificationMessageRepositoryRepository == null
                    && GetIDBNotificationMessageRepositoryRepository != null)
                {
                    _dbIDBNotificationMessageRepositoryRepository = GetIDBNotificationMessageRepositoryRepository.Invoke();
                }
                return _dbIDBNotificationMessageRepositoryRepository;
            }
        }
        /// <summary>
        /// Object - Dependency Injection
        /// </summary>
        [Dependency]
        public Func<INotificationMessage> CreateNotificationMessage { get; set; }

        #endregion

        #region Accessor Properties


        /// <summary>
        /// Every accessor forwards to DataModel, so assigning a new DataModel changes all of these
        /// values at once.
        /// </summary>
        public virtual long NotificationMessageKey
        {
            get { return DataModel.NotificationMessageKey; }
            set { DataModel.NotificationMessageKey = value; }
        }
        public virtual string UserName
        {
            get { return DataModel.UserName; }
            set { DataModel.UserName = value; }
        }
        public virtual string Message
        {
            get { return DataModel.Message; }
            set { DataModel.Message = value; }
        }
        public virtual int Status
        {
            get { return DataModel.Status; }
            set { DataModel.Status = value; }
        }
        public virtual int Deleted
        {
            get { return DataModel.Deleted; }
            set { DataModel.Deleted = value; }
        }
        public virtual int MessageType
        {
            get { return DataModel.MessageType; }
            set { DataModel.MessageType = value; }
        }

        public virtual DateTime CreateDate
        {
            get { return DataModel.CreateDate; }
            set { DataModel.CreateDate = value; }
        }

        public virtual string MessageText
        {
            get { return DataModel.MessageText; }
            set { DataModel.MessageText = value; }
        }

        public virtual int IsRead
        {
            get { return DataModel.IsRead; }
            set { DataModel.IsRead = value; }
        }

        #endregion

        #region DataBase methods

        public void InsertDb()
        {
            // Writes the repository-generated key back into the record, so a later UpdateDb
            // carries it.
            NotificationMessageKey = DBNotificationMessageRepository.AddNew(DataModel).Value;
        }
        public void DeleteDb()
        {
            // Deletion is keyed by the inherited ID rather than by NotificationMessageKey.
            DBNotificationMessageRepository.Delete(ID);
        }
        public void UpdateDb()
        {
            DBNotificationMessageRepository.Update(DataModel);
        }



        public VELTATIA.TRS.Common.Data.Domain.NotificationMessage Data2Object(System.Data.DataRow row)
        {
            return row.ConvertToModel<VELTATIA.TRS.Common.Data.Domain.NotificationMessage>();
        }

        /// <summary>
        /// Starts as a fresh empty record, so the accessors work before any data is loaded.
        /// </summary>
        public VELTATIA.TRS.Common.Data.Domain.NotificationMessage DataModel { get; set; } = new VELTATIA.TRS.Common.Data.Domain.NotificationMessage();

        #endregion

        #region Business Logic

        public List<INotificationMessage> GetMessagesNotification(int type, int category, string userName)
        {
            var messageList = new List<INotificationMessage>();

            // Only the first table of the returned DataSet is read. An empty table gives an empty
            // list.
            System.Data.DataSet ds =  DBIDBNotificationMessageRepositoryRepository.GetMessagesNotification(type, category, userName);
            foreach (System.Data.DataRow row in ds.Tables[0].Rows)
            {
                // Each item comes from the injected factory, so its own dependencies are set. The
                // row is then mapped through that item's Data2Object and assigned as its record.
                var item = CreateNotificationMessage();
                item.DataModel = item.Data2Object(row);
                messageList.Add(item);
            }
            return messageList;
        }

        public NotificationMessageType GetMessagesNotificationByMessageType(int type, string userName)
        {
            // The repository count is reported as UnreadCount, paired with the requested type.
            int unreadCount = DBIDBNotificationMessageRepositoryRepository.CountMessagesNotificationByMessageType(type, userName);
            var l = new NotificationMessageType();
            l.UnreadCount = unreadCount;
            l.MessageType = type;
            return l;

        }

        public bool UpdateNotificationMessages(string keys, string actionType)
        {
            // The keys string and action type pass straight through, and the repository defines
            // their format.
            return DBIDBNotificationMessageRepositoryRepository.UpdateNotificationMessages(keys, actionType);
        }

        public int CountUnReadMessage(string userName)
        {
            return DBIDBNotificationMessageRepositoryRepository.CountUnReadMessage(userName);
        }

        public int CountMessagesNotificationByMessageType(int type, string userName)
        {
            return DBIDBNotificationMessageRepositoryRepository.CountMessagesNotificationByMessageType(type, userName);
        }
        #endregion
    }
}
