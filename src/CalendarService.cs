/*
 * Stores calendar appointments and their link rows to opportunity, note, task and phone items, and
 * then announces each change to client users over a message queue. Every write opens its own
 * database access and makes its row changes inside one ReadCommitted transaction. Notices go out
 * only after the commit, and a notice that fails is logged rather than thrown. The public methods
 * and the explicit ICalendarSyncService members share the same DAOs. The sync members use their
 * own CalendarOps read and update calls, rethrow errors without wrapping them, and pass recurrence
 * items to a private helper that re-announces the parent appointment.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Core;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Message.Delegate;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Common.ExceptionHandler;
using PELDEBEX.ServerCluster.MyHttpContext;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// The sync members are implemented explicitly, so callers reach them only through an
    /// ICalendarSyncService reference. Inside this class, a plain this.Get call binds to the public
    /// Get, not to ICalendarSyncService.Get.
    /// </summary>
    public class CalendarService : ICalendarService, ICalendarSyncService
    {
        /// <summary>
        /// Receives one OnSaved call for each item kind a newly saved calendar is linked to.
        /// </summary>
        private readonly IRelationMessageService _iRelationMessageService;
        /// <summary>
        /// One DAO per link table. The Save paths add a row when the matching id on the
        /// CalendarLong is non-empty, and the Delete paths remove every row whose CalendarId
        /// matches the deleted calendar.
        /// </summary>
        private readonly IOpportunityToCalendarDao _iOpportunityToCalendarDao;
        private readonly INoteToCalendarDao _iNoteToCalendarDao;
        private readonly ITaskToCalendarDao _iTaskToCalendarDao;
        private readonly IPhoneToCalendarDao _iPhoneToCalendarDao;

        /// <summary>
        /// Static, so every instance logs under one category, taken through reflection from the
        /// type that declares this field.
        /// </summary>
        private static readonly ILogger _logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public CalendarService(IOpportunityToCalendarDao opportunityToCalendarDao, INoteToCalendarDao noteToCalendarDao, ITaskToCalendarDao taskToCalendarDao, IPhoneToCalendarDao phoneToCalendarDao, IRelationMessageService relationMessageService)
        {
            _iOpportunityToCalendarDao = opportunityToCalendarDao;
            _iNoteToCalendarDao = noteToCalendarDao;
            _iTaskToCalendarDao = taskToCalendarDao;
            _iPhoneToCalendarDao = phoneToCalendarDao;
            this._iRelationMessageService = relationMessageService;
        }

        #region Non-Sync methods
        /// <summary>
        /// Reads through CalendarOps.Read on a short-lived access that is disposed once the result
        /// is returned. ICalendarSyncService.Get uses CalendarOps.Get instead.
        /// GetWithRecurrenceExceptions and Client_incrementalSync both end up here.
        /// </summary>
        public CalendarLong Get(Guid id)
        {
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                return CalendarOps.Read(access, id);
            }
        }

        /// <summary>
        /// Inserts the calendar and its link rows in one transaction, then sends relation notices
        /// and a Create message to clients. Only a database failure reaches the caller, and it
        /// arrives as a TransactionException. Notice failures are logged, and the new CalendarLong
        /// is still returned.
        /// </summary>
        public CalendarLong Save(CalendarLong calendarLong, Relation.ItemNew itemNew, bool replicationMode = false)
        {
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                // Read before the transaction starts, so the catch block can name the user in its
                // error text, and the client message can leave this user out of its recipient
                // list.
                var userId = ContextHeader.GetHeader<Guid>(Modules.UserId);

                CalendarLong newCalendarLong;
                try
                {
                    access.BeginTransaction(IsolationLevel.ReadCommitted);
                    // The inserted result supplies the Calendar.Id that every link row below
                    // points to.
                    newCalendarLong = CalendarOps.Insert(access, calendarLong, itemNew);

                    // A link row is added only for a non-empty id. For example, with OpportunityId
                    // set and NoteId, TaskId and PhoneId empty, exactly one OpportunityToCalendar
                    // row is saved.
                    if (calendarLong.OpportunityId != Guid.Empty)
                    {
                        var opportunityToCalendar = new OpportunityToCalendar()
                        {
                            CalendarId = newCalendarLong.Calendar.Id,
                            OpportunityId = newCalendarLong.OpportunityId,
                        };
                        _iOpportunityToCalendarDao.Save(opportunityToCalendar);
                    }

                    if (calendarLong.NoteId != Guid.Empty)
                    {
                        var noteToCalendar = new NoteToCalendar()
                        {
                            CalendarId = newCalendarLong.Calendar.Id,
                            NoteId = newCalendarLong.NoteId,
                        };
                        _iNoteToCalendarDao.Save(noteToCalendar);
                    }
                    if (calendarLong.TaskId != Guid.Empty)
                    {
                        var taskToCalendar = new TaskToCalendar()
                        {
                            CalendarId = newCalendarLong.Calendar.Id,
                            TaskId = newCalendarLong.TaskId,
                        };
                        _iTaskToCalendarDao.Save(taskToCalendar);
                    }
                    if (calendarLong.PhoneId != Guid.Empty)
                    {
                        var phoneToCalendar = new PhoneToCalendar()
                        {
                            CalendarId = newCalendarLong.Calendar.Id,
                            PhoneId = newCalendarLong.PhoneId,
                        };
                        _iPhoneToCalendarDao.Save(phoneToCalendar);
                    }

                    // Reached only after the insert and every needed link row succeed. A throw
                    // anywhere above jumps to the catch block before this commit.
                    access.CommitTransaction();
                }
                catch (Exception e)
                {
                    // The rollback comes before the error text is built and logged. The original
                    // exception is kept as the inner exception of the TransactionException that
                    // callers receive.
                    access.RollbackTransaction();
                    string transactionExceptionMessage = CheckRights.GetTransactionExceptionMessage(userId, "Save", GetType().Name);
                    _logger.LogError(e, "Save error: {Message}", transactionExceptionMessage);
                    throw new TransactionException(transactionExceptionMessage, e);
                }

                // The appointment is committed, so a failed notification is only logged.
                try
                {
                    // One list holding a single id, passed unchanged to every OnSaved call below.
                    // The id comes from the passed-in calendarLong, not from newCalendarLong.
                    var calendarIds = new List<Guid>();

                    calendarIds.Add(calendarLong.Calendar.Id);

                    // The calls run in the order opportunity, note, task, phone, all inside one
                    // try block. If an earlier call throws, the later ones are skipped and only
                    // one error is logged.
                    if (calendarLong.OpportunityId != Guid.Empty)
                    {
                        this._iRelationMessageService.OnSaved(new Entity(EntityType.Opportunity, calendarLong.OpportunityId), ItemType.Calendar, calendarIds);
                    }
                    if (calendarLong.NoteId != Guid.Empty)
                    {
                        this._iRelationMessageService.OnSaved(new Entity(EntityType.Note, calendarLong.NoteId), ItemType.Calendar, calendarIds);
                    }
                    if (calendarLong.TaskId != Guid.Empty)
                    {
                        this._iRelationMessageService.OnSaved(new Entity(EntityType.Task, calendarLong.TaskId), ItemType.Calendar, calendarIds);
                    }
                    if (calendarLong.PhoneId != Guid.Empty)
                    {
                        this._iRelationMessageService.OnSaved(new Entity(EntityType.Phone, calendarLong.PhoneId), ItemType.Calendar, calendarIds);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Relation message error");
                }

                #region message to the client

                try
                {
                    // Recipients are the subscribers of the owner's calendar plus the owner. The
                    // current user is then dropped, since that user made the change.
                    var subscriberUserIds = new List<Guid>();
                    subscriberUserIds.AddRange(CalendarOps.GetSubscribers(access, calendarLong.Calendar.OwnerId));
                    subscriberUserIds.Add(calendarLong.Calendar.OwnerId);
                    // List.Remove drops only the first matching entry. For example, with
                    // subscribers [A, B], owner A and current user A, the list [A, B, A] becomes
                    // [B, A].
                    subscriberUserIds.Remove(userId);

                    // Each item relation is reduced to an Entity built from its left side. A null
                    // ItemRelations gives an empty list instead of a null.
                    var clients = calendarLong.ItemRelations?.Select(e => new Entity(e.LeftType, e.LeftId)).ToList()
                        ?? new List<Entity>();

                    // The message carries the calendar from the passed-in object, not from
                    // newCalendarLong.
                    var calendarClientRecord = new CalendarClientRecord(
                        CalendarMessageType.Create,
                        calendarLong.Calendar.OwnerId,
                        calendarLong.Calendar,
                        clients
                    );
                    const string msgLabel = MessageQueue.ToClients;
                    var messageEventArgs = new MessageEventArgs(MessageType.Calendar, calendarClientRecord)
                    {
                        ToUserIds = subscriberUserIds
                    };

                    // Delivery to individual users is chosen by ToUserIds. The queue name and
                    // label stay the same for every calendar message in this class.
                    ProcessMessage.SendMessage(Constants.ToMessageServerMsmqName, msgLabel, messageEventArgs);

                    _logger.LogDebug("Created Message sent: {Id}", newCalendarLong.Calendar.Id);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Created Message error");
                }

                #endregion message to the client

                // Returned even when the relation notices or the client message failed, because
                // those steps only log their errors.
                return newCalendarLong;
            }
        }

        /// <summary>
        /// Updates through CalendarOps.Update and then sends an Update message. The transaction has
        /// no catch block here, so an exception from the update reaches the caller unwrapped after
        /// the using block disposes the access.
        /// </summary>
        public CalendarLong Update(CalendarLong calendarLong)
        {
            CalendarLong newCalendarLong;
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                access.BeginTransaction(IsolationLevel.ReadCommitted);
                newCalendarLong = CalendarOps.Update(access, calendarLong);
                access.CommitTransaction();
            }

            // Read only after the commit. It is used only to leave the current user out of the
            // recipients.
            var userId = ContextHeader.GetHeader<Guid>(Modules.UserId);

            #region message to the client

            try
            {
                var subscriberUserIds = new List<Guid>();
                // A second access is needed because the first one was disposed when the using
                // block above ended.
                using (var access = Database.Access.NewAccess(Constants.Database))
                {
                    subscriberUserIds.AddRange(CalendarOps.GetSubscribers(access, calendarLong.Calendar.OwnerId));
                }
                subscriberUserIds.Add(calendarLong.Calendar.OwnerId);
                subscriberUserIds.Remove(userId);
                // The message is built from the passed-in calendarLong. newCalendarLong is only
                // returned.
                var clients = calendarLong.ItemRelations?.Select(e => new Entity(e.LeftType, e.LeftId)).ToList()
                    ?? new List<Entity>();

                var calendarClientRecord = new CalendarClientRecord(
                    CalendarMessageType.Update,
                    calendarLong.Calendar.OwnerId,
                    calendarLong.Calendar,
                    clients
                );
                const string msgLabel = MessageQueue.ToClients;
                var messageEventArgs = new MessageEventArgs(MessageType.Calendar, calendarClientRecord)
                {
                    ToUserIds = subscriberUserIds
                };
                ProcessMessage.SendMessage(Constants.ToMessageServerMsmqName, msgLabel, messageEventArgs);

                _logger.LogDebug("Updated Message sent: {Id}", calendarClientRecord.Calendar.Id);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Updated Message error");
            }

            #endregion message to the client
            return newCalendarLong;
        }

        /// <summary>
        /// Deletes the calendar row and all of its link rows in one transaction, then sends a
        /// Delete message. Database errors are wrapped in a TransactionException, the same way Save
        /// wraps them.
        /// </summary>
        public void Delete(Guid calendarId)
        {
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                var userId = ContextHeader.GetHeader<Guid>(Modules.UserId);

                Calendar calendar;
                try
                {
                    calendar = Calendar.Read(access, calendarId);
                    // An unknown id returns quietly, with no transaction, no error and no client
                    // message.
                    if (calendar == null) return;

                    access.BeginTransaction(IsolationLevel.ReadCommitted);

                    // The calendar row is deleted first and the link rows after it. They share one
                    // transaction, so a failure in any step rolls back all of them.
                    Calendar.Delete(access, calendar);

                    // Selects the link rows' own Id values, and each one is passed to the DAO's
                    // Delete. If the calendar has no links, the loop does not run.
                    var opportunityIds = _iOpportunityToCalendarDao.GetQuery()
                        .Where(e => e.CalendarId == calendarId)
                        .Select(e => e.Id);
                    foreach (var opportunityId in opportunityIds)
                    {
                        this._iOpportunityToCalendarDao.Delete(opportunityId);
                    }

                    var noteIds = _iNoteToCalendarDao.GetQuery()
                        .Where(e => e.CalendarId == calendarId)
                        .Select(e => e.Id);
                    foreach (var noteId in noteIds)
                    {
                        this._iNoteToCalendarDao.Delete(noteId);
                    }
                    var taskIds = _iTaskToCalendarDao.GetQuery()
                        .Where(e => e.CalendarId == calendarId)
                        .Select(e => e.Id);
                    foreach (var taskId in taskIds)
                    {
                        this._iTaskToCalendarDao.Delete(taskId);
                    }
                    var phoneIds = _iPhoneToCalendarDao.GetQuery()
                        .Where(e => e.CalendarId == calendarId)
                        .Select(e => e.Id);
                    foreach (var phoneId in phoneIds)
                    {
                        this._iPhoneToCalendarDao.Delete(phoneId);
                    }
                    access.CommitTransaction();
                }
                catch (Exception e)
                {
                    access.RollbackTransaction();
                    string transactionExceptionMessage = CheckRights.GetTransactionExceptionMessage(userId, "Delete", GetType().Name);
                    _logger.LogError(e, "Save error: {Message}", transactionExceptionMessage);
                    throw new TransactionException(transactionExceptionMessage, e);
                }

                #region message to the client

                // Runs after the commit on the same access. Unlike Save and Update, the current
                // user stays in the recipient list. The record carries an empty client list, and
                // the calendar object read before the delete.
                try
                {
                    var subscriberUserIds = new List<Guid>();
                    subscriberUserIds.AddRange(CalendarOps.GetSubscribers(access, calendar.OwnerId));
                    subscriberUserIds.Add(calendar.OwnerId);
                    const string msgLabel = MessageQueue.ToClients;
                    var calendarClientRecord = new CalendarClientRecord(
                        CalendarMessageType.Delete,
                        calendar.OwnerId,
                        calendar,
                        new List<Entity>()
                    );
                    var messageEventArgs = new MessageEventArgs(MessageType.Calendar, calendarClientRecord)
                    {
                        ToUserIds = subscriberUserIds
                    };
                    ProcessMessage.SendMessage(Constants.ToMessageServerMsmqName, msgLabel, messageEventArgs);

                    _logger.LogDebug("Deleted Message sent: {Id}", calendarId);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Deleted Message error");
                }

                #endregion message to the client
            }
        }
        #endregion Non-Sync methods

        #region  Sync methods
        /// <summary>
        /// Reads through CalendarOps.Get, while the public Get uses CalendarOps.Read.
        /// </summary>
        CalendarLong ICalendarSyncService.Get(Guid id)
        {
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                return CalendarOps.Get(access, id);
            }
        }

        CalendarLong ICalendarSyncService.GetWithRecurrenceExceptions(Guid id)
        {
            // this.Get binds to the public Get, so this returns the CalendarOps.Read result, not
            // the result of the sync Get above.
            return this.Get(id);
        }

        /// <summary>
        /// Writes the same rows as the public Save. On failure it logs and rethrows the original
        /// exception instead of wrapping it. Its client message depends on the recurrence type and
        /// does not leave out the current user.
        /// </summary>
        CalendarLong ICalendarSyncService.Save(CalendarLong calendarLong, Relation.ItemNew itemNew)
        {
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                CalendarLong newCalendarLong;
                try
                {
                    access.BeginTransaction(IsolationLevel.ReadCommitted);
                    newCalendarLong = CalendarOps.Insert(access, calendarLong, itemNew);

                    if (calendarLong.OpportunityId != Guid.Empty)
                    {
                        var opportunityToCalendar = new OpportunityToCalendar()
                        {
                            CalendarId = newCalendarLong.Calendar.Id,
                            OpportunityId = newCalendarLong.OpportunityId,
                        };
                        _iOpportunityToCalendarDao.Save(opportunityToCalendar);
                    }

                    if (calendarLong.NoteId != Guid.Empty)
                    {
                        var noteToCalendar = new NoteToCalendar()
                        {
                            CalendarId = newCalendarLong.Calendar.Id,
                            NoteId = newCalendarLong.NoteId,
                        };
                        _iNoteToCalendarDao.Save(noteToCalendar);
                    }
                    if (calendarLong.TaskId != Guid.Empty)
                    {
                        var taskToCalendar = new TaskToCalendar()
                        {
                            CalendarId = newCalendarLong.Calendar.Id,
                            TaskId = newCalendarLong.TaskId,
                        };
                        _iTaskToCalendarDao.Save(taskToCalendar);
                    }
                    if (calendarLong.PhoneId != Guid.Empty)
                    {
                        var phoneToCalendar = new PhoneToCalendar()
                        {
                            CalendarId = newCalendarLong.Calendar.Id,
                            PhoneId = newCalendarLong.PhoneId,
                        };
                        _iPhoneToCalendarDao.Save(phoneToCalendar);
                    }

                    access.CommitTransaction();
                }
                catch (Exception e)
                {
                    access.RollbackTransaction();
                    _logger.LogError(e, "Sync save error");
                    // A bare throw rethrows the original exception with its stack trace intact.
                    throw;
                }

                // The appointment is committed, so a failed notification is only logged.
                try
                {
                    var calendarIds = new List<Guid>();

                    calendarIds.Add(calendarLong.Calendar.Id);

                    if (calendarLong.OpportunityId != Guid.Empty)
                    {
                        this._iRelationMessageService.OnSaved(new Entity(EntityType.Opportunity, calendarLong.OpportunityId), ItemType.Calendar, calendarIds);
                    }
                    if (calendarLong.NoteId != Guid.Empty)
                    {
                        this._iRelationMessageService.OnSaved(new Entity(EntityType.Note, calendarLong.NoteId), ItemType.Calendar, calendarIds);
                    }
                    if (calendarLong.TaskId != Guid.Empty)
                    {
                        this._iRelationMessageService.OnSaved(new Entity(EntityType.Task, calendarLong.TaskId), ItemType.Calendar, calendarIds);
                    }
                    if (calendarLong.PhoneId != Guid.Empty)
                    {
                        this._iRelationMessageService.OnSaved(new Entity(EntityType.Phone, calendarLong.PhoneId), ItemType.Calendar, calendarIds);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Relation message error");
                }

                #region message to the client
                try
                {
                    // Occurrence and master items are not announced on their own. The parent
                    // appointment found through RecurrenceId is re-sent as an Update instead, and
                    // every other type gets its own Create message.
                    switch (calendarLong.Calendar.RecurrenceType)
                    {
                        // Recurrence Exceptions & Recurrence Items will be informed when the Recurrence Appointment item is received.
                        case RecurrenceType.ChangedOccurrence:
                        case RecurrenceType.DeletedOccurrence:
                        case RecurrenceType.MasterOccurrence:
                            // Any exception from the helper lands in the catch below and is logged
                            // as "Created Message error".
                            Client_incrementalSync(calendarLong.Calendar.RecurrenceId);
                            break;

                        default:
                            // A HashSet keeps each recipient once. For example, an owner who also
                            // appears among the subscribers is listed a single time. The current
                            // user is not removed here.
                            var subscriberUserIdSet = new HashSet<Guid>();
                            subscriberUserIdSet.AddRange(CalendarOps.GetSubscribers(access, calendarLong.Calendar.OwnerId));
                            subscriberUserIdSet.Add(calendarLong.Calendar.OwnerId);
                            var subscriberUserIds = subscriberUserIdSet.ToList();

                            var clients = calendarLong.ItemRelations?.Select(e => new Entity(e.LeftType, e.LeftId)).ToList()
                                ?? new List<Entity>();

                            // The record uses the calendar and relations of the passed-in
                            // calendarLong, while the logged id comes from newCalendarLong.
                            var calendarClientRecord = new CalendarClientRecord(
                                CalendarMessageType.Create,
                                calendarLong.Calendar.OwnerId,
                                calendarLong.Calendar,
                                clients
                            );
                            const string msgLabel = MessageQueue.ToClients;
                            var messageEventArgs = new MessageEventArgs(MessageType.Calendar, calendarClientRecord)
                            {
                                ToUserIds = subscriberUserIds
                            };
                            ProcessMessage.SendMessage(Constants.ToMessageServerMsmqName, msgLabel, messageEventArgs);

                            _logger.LogDebug("Created Message sent: {Id}", newCalendarLong.Calendar.Id);
                            break;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Created Message error");
                }
                #endregion message to the client

                // Returned whichever recurrence branch ran, and even if the notices failed.
                return newCalendarLong;
            }
        }

        /// <summary>
        /// Updates through CalendarOps.UpdateSyncedItem and then sends notices by recurrence type,
        /// following the same rules as the sync Save. The transaction has no catch block, so an
        /// update error reaches the caller after the access is disposed.
        /// </summary>
        CalendarLong ICalendarSyncService.Update(CalendarLong calendarLong)
        {
            CalendarLong newCalendarLong;
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                access.BeginTransaction(IsolationLevel.ReadCommitted);
                newCalendarLong = CalendarOps.UpdateSyncedItem(access, calendarLong);
                access.CommitTransaction();
            }

            #region message to the client
            try
            {
                // Occurrence and master types re-announce the parent appointment. Every other type
                // sends an Update for this calendar to the owner and the subscribers.
                switch (calendarLong.Calendar.RecurrenceType)
                {
                    // Recurrence Exceptions & Recurrence Items will be informed when the Recurrence Appointment item is received.
                    case RecurrenceType.ChangedOccurrence:
                    case RecurrenceType.DeletedOccurrence:
                    case RecurrenceType.MasterOccurrence:
                        Client_incrementalSync(calendarLong.Calendar.RecurrenceId);
                        break;
                    default:
                        var subscriberUserIdSet = new HashSet<Guid>();
                        // A fresh access, because the one used for the update has already been
                        // disposed.
                        using (var access = Database.Access.NewAccess(Constants.Database))
                        {
                            subscriberUserIdSet.AddRange(CalendarOps.GetSubscribers(access, calendarLong.Calendar.OwnerId));
                        }
                        subscriberUserIdSet.Add(calendarLong.Calendar.OwnerId);
                        var subscriberUserIds = subscriberUserIdSet.ToList();

                        var clients = calendarLong.ItemRelations?.Select(e => new Entity(e.LeftType, e.LeftId)).ToList()
                            ?? new List<Entity>();

                        var calendarClientRecord = new CalendarClientRecord(
                            CalendarMessageType.Update,
                            calendarLong.Calendar.OwnerId,
                            calendarLong.Calendar,
                            clients
                        );
                        const string msgLabel = MessageQueue.ToClients;
                        var messageEventArgs = new MessageEventArgs(MessageType.Calendar, calendarClientRecord)
                        {
                            ToUserIds = subscriberUserIds
                        };
                        ProcessMessage.SendMessage(Constants.ToMessageServerMsmqName, msgLabel, messageEventArgs);

                        _logger.LogDebug("Updated Message sent: {Id}", calendarClientRecord.Calendar.Id);
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Updated Message error");
            }
            #endregion message to the client

            return newCalendarLong;
        }

        /// <summary>
        /// Deletes the calendar, passes its ItemNew records to ItemNewOps.Update, and removes its
        /// link rows, all in one transaction. Errors are rethrown unwrapped. Notices are sent after
        /// the access is closed.
        /// </summary>
        void ICalendarSyncService.Delete(Guid id)
        {
            Calendar calendar;
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                try
                {
                    calendar = Calendar.Read(access, id);
                    // An unknown id returns before any transaction and sends no notice. Past the
                    // try block, calendar is therefore always the non-null row read here.
                    if (calendar == null) return;

                    access.BeginTransaction(IsolationLevel.ReadCommitted);

                    Calendar.Delete(access, calendar);

                    // Each ItemNew record loaded for this calendar is passed back unchanged to
                    // ItemNewOps.Update. This happens inside the same transaction as the delete.
                    var itemNewList = ItemNewOps.LoadAll(access, calendar.Id, ItemType.Calendar);
                    foreach (var itemNew in itemNewList)
                    {
                        ItemNewOps.Update(access, itemNew);
                    }

                    var opportunityIds = _iOpportunityToCalendarDao.GetQuery()
                        .Where(e => e.CalendarId == id)
                        .Select(e => e.Id);
                    foreach (var opportunityId in opportunityIds)
                    {
                        this._iOpportunityToCalendarDao.Delete(opportunityId);
                    }

                    var noteIds = _iNoteToCalendarDao.GetQuery()
                        .Where(e => e.CalendarId == id)
                        .Select(e => e.Id);
                    foreach (var noteId in noteIds)
                    {
                        this._iNoteToCalendarDao.Delete(noteId);
                    }
                    var taskIds = _iTaskToCalendarDao.GetQuery()
                        .Where(e => e.CalendarId == id)
                        .Select(e => e.Id);
                    foreach (var taskId in taskIds)
                    {
                        this._iTaskToCalendarDao.Delete(taskId);
                    }
                    var phoneIds = _iPhoneToCalendarDao.GetQuery()
                        .Where(e => e.CalendarId == id)
                        .Select(e => e.Id);
                    foreach (var phoneId in phoneIds)
                    {
                        this._iPhoneToCalendarDao.Delete(phoneId);
                    }
                    access.CommitTransaction();
                }
                catch (Exception e)
                {
                    // Errors from the read, the delete, the ItemNew updates or the link removals
                    // all end up here and are rethrown after the rollback.
                    access.RollbackTransaction();
                    _logger.LogError(e, "Sync delete error");
                    throw;
                }
            }

            #region message to the client
            try
            {
                // Uses the calendar read before the delete, so its RecurrenceType and RecurrenceId
                // are still available after the row is gone.
                switch (calendar.RecurrenceType)
                {
                    // Recurrence Exceptions & Recurrence Items will be informed when the Recurrence Appointment item is received.
                    case RecurrenceType.ChangedOccurrence:
                    case RecurrenceType.DeletedOccurrence:
                    case RecurrenceType.MasterOccurrence:
                        Client_incrementalSync(calendar.RecurrenceId);
                        break;
                    default:
                        // A separate access serves the subscriber lookup. The transaction's access
                        // was disposed when the using block above closed.
                        using (var accessA = Database.Access.NewAccess(Constants.Database))
                        {
                            var subscriberUserIdSet = new HashSet<Guid>();
                            subscriberUserIdSet.AddRange(CalendarOps.GetSubscribers(accessA, calendar.OwnerId));
                            subscriberUserIdSet.Add(calendar.OwnerId);
                            var subscriberUserIds = subscriberUserIdSet.ToList();
                            const string msgLabel = MessageQueue.ToClients;
                            // The Delete record carries an empty client list, because the link
                            // rows are already gone.
                            var calendarClientRecord = new CalendarClientRecord(
                                CalendarMessageType.Delete,
                                calendar.OwnerId,
                                calendar,
                                new List<Entity>()
                            );
                            var messageEventArgs = new MessageEventArgs(MessageType.Calendar, calendarClientRecord)
                            {
                                ToUserIds = subscriberUserIds
                            };
                            ProcessMessage.SendMessage(Constants.ToMessageServerMsmqName, msgLabel, messageEventArgs);

                            _logger.LogDebug("Deleted Message sent: {Id}", id);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Deleted Message error");
            }
            #endregion message to the client
        }

        /// <summary>
        /// Like the three lookups below, this opens a short-lived access, returns the CalendarOps
        /// result directly and disposes the access on return.
        /// </summary>
        Guid ICalendarSyncService.GetAppointmentId(Guid recurrenceId)
        {
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                return CalendarOps.GetAppointmentId(access, recurrenceId);
            }
        }

        IList<Guid> ICalendarSyncService.GetRecurrenceExceptionIds(Guid recurrenceId)
        {
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                return CalendarOps.GetRecurrenceExceptionIds(access, recurrenceId);
            }
        }

        DateTime ICalendarSyncService.GetOriginalStartTime(Guid id)
        {
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                return CalendarOps.GetOriginalStartTime(access, id);
            }
        }

        Guid ICalendarSyncService.GetRecurrenceId(Guid id)
        {
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                return CalendarOps.GetRecurrenceId(access, id);
            }
        }
        #endregion Sync methods

        /// <summary>
        /// Send status update to clients
        /// </summary>
        /// <remarks>
        /// Recurrences and Recurrence Exceptions will be informed via this Recurrence Appointment
        /// </remarks>
        private void Client_incrementalSync(Guid recurrenceId)
        {
            // The cast is needed because GetAppointmentId is implemented explicitly and cannot be
            // called on this directly.
            var appointmentId = ((ICalendarSyncService)this).GetAppointmentId(recurrenceId);
            // this.Get is the public Get, which reads through CalendarOps.Read.
            var calendarLong = this.Get(appointmentId);
            // If no appointment is found for the recurrence, no message is sent.
            if (calendarLong == null) return;

            // A HashSet removes duplicate recipients. The current user is not excluded.
            var subscriberUserIds = new HashSet<Guid>();
            using (var access = Database.Access.NewAccess(Constants.Database))
            {
                subscriberUserIds.AddRange(CalendarOps.GetSubscribers(access, calendarLong.Calendar.OwnerId));
            }
            subscriberUserIds.Add(calendarLong.Calendar.OwnerId);
            var clients = calendarLong.ItemRelations?.Select(e => new Entity(e.LeftType, e.LeftId)).ToList()
                ?? new List<Entity>();

            // Always sent as Update, even when the triggering item was created or deleted.
            var calendarClientRecord = new CalendarClientRecord(
                CalendarMessageType.Update,
                calendarLong.Calendar.OwnerId,
                calendarLong.Calendar,
                clients
            );
            const string msgLabel = MessageQueue.ToClients;
            var messageEventArgs = new MessageEventArgs(MessageType.Calendar, calendarClientRecord)
            {
                ToUserIds = subscriberUserIds.ToList(),
            };
            // The helper has no catch of its own. A lookup or send failure goes back to the
            // calling try block and is logged under that caller's message.
            ProcessMessage.SendMessage(Constants.ToMessageServerMsmqName, msgLabel, messageEventArgs);

            _logger.LogDebug("Updated Message sent: {Id}", calendarClientRecord.Calendar.Id);
        }
    }
}
