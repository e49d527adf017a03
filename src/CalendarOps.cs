/*
 * Static data-access helpers for calendar entries: listing and reading them, sharing them between
 * users, managing recurrences and their exceptions, and inserting, updating or soft-deleting them,
 * including those arriving from a sync connector. Nearly every method builds a Parameters bag of
 * named values, picks a named query from Queries.Calendar and hands both to EntityDao, Access or
 * DataBroker. ReadAllCalendarLong assembles many CalendarLong objects from four batch queries
 * joined in memory, while Read and Get assemble one with per-row lookups. Writes go through
 * Update(Calendar), which stamps ModifiedOn. Insert needs a fixed order: recurrence row, then
 * calendar row, then the reminders, relations and ItemNew that point at the calendar's new id. The
 * only shared state is the Logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Microsoft.Extensions.Logging;

using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Calendar {

public static class CalendarOps {

  /// <summary>
  /// Used only by the catch blocks of the update and delete methods, which log the failure and then
  /// rethrow it.
  /// </summary>
  private static readonly ILogger Logger = AppLogger.CreateLogger(typeof(CalendarOps));

  /// <summary>
  /// The user, timestamp and owner are bound by name and the rows map straight onto CalendarUser;
  /// any filtering by them happens inside the query.
  /// </summary>
  public static IList<CalendarUser> ReadAll(Access access, Guid userId, DateTime timestamp, Guid ownerId) {
    Parameters parameters = new Parameters();
    parameters.Add("@userId", userId);
    parameters.Add("@timestamp", timestamp);
    parameters.Add("@ownerId", ownerId);
    return EntityDao.LoadAll<CalendarUser>(
      access, Queries.Calendar.LoadAllCalendarByUserQuery, parameters, 120);
  }

  /// <summary>
  /// Any cut-off by lastSyncTime is applied by the query; this method only binds the two values and
  /// maps the rows.
  /// </summary>
  public static IList<ItemNew> LoadAllItemNew(Access access, Guid userId, DateTime lastSyncTime) {
    Parameters parameters = new Parameters();
    parameters.Add("@userId", userId);
    parameters.Add("@lastSyncTime", lastSyncTime);
    return EntityDao.LoadAll<ItemNew>(
      access, Queries.Calendar.ItemNewQueryByUserIdLastSyncTime, parameters, 120);
  }

  /// <summary>
  /// Returns the single ItemNew matched by user and item; the result when no row matches is
  /// whatever EntityDao.Load gives back.
  /// </summary>
  public static ItemNew ReadItemNew(Access access, Guid userId, Guid itemId) {
    Parameters parameters = new Parameters();
    parameters.Add("@userId", userId);
    parameters.Add("@itemId", itemId);
    return EntityDao.Load<ItemNew>(access, Queries.Calendar.ReadCalendarItemNew, parameters, 30);
  }

  public static IList<CalendarStatus> GetStatuses(Access access, Guid userId, DateTime startDate, DateTime endDate) {
    Parameters parameters = new Parameters();
    parameters.Add("@userId", userId);
    parameters.Add("@startDate", startDate);
    parameters.Add("@endDate", endDate);
    return EntityDao.LoadAll<CalendarStatus>(
      access, Queries.Calendar.GetStatusesByUserIdByDates, parameters, 120);
  }

  /// <summary>
  /// Loads only the ids; GetRecurrentCalendars turns them into full objects.
  /// </summary>
  private static IList<Guid> GetRecurrenceCalendarIds(Access access, Guid userId) {
    Parameters parameters = new Parameters();
    parameters.Add("@userId", userId);
    return EntityDao.LoadAll<Guid>(access, Queries.Calendar.GetRecurrentItemsQueryByUserId, parameters, 120);
  }

  /// <summary>
  /// One id query followed by one full Read per id, and each Read runs several more queries of its
  /// own. A Read that finds no row yields null, and that null is placed in the list as is.
  /// </summary>
  public static List<CalendarLong> GetRecurrentCalendars(Access access, Guid userId) {
    return GetRecurrenceCalendarIds(access, userId).Select(id => Read(access, id)).ToList();
  }

  /// <summary>
  /// Stores the enum name of Complete as text, the same string form that
  /// GetAllRequireIndexCalendarIds and GetCalendarsForIndex bind when selecting rows by index
  /// state.
  /// </summary>
  public static void UpdateIndexField(Access access, Guid id) {
    string queryString = Queries.Calendar.UpdateIndexFieldQuery;
    Parameters parameters = new Parameters();
    parameters.Add("@id", id);
    parameters.Add("@indexField", DBIndexUpdateMethod.Complete.ToString());
    access.ExecuteCommand(queryString, parameters, 30);
  }

  /// <summary>
  /// Read-modify-write: the whole stored row is loaded, one flag is changed and the row is written
  /// back through Update, which also refreshes ModifiedOn.
  /// </summary>
  public static void SetPrivacyStatus(Access access, Guid userId, Guid calendarId, bool isPrivate) {
    Calendar calendar = EntityDao<Calendar>.Read(access, calendarId);
    calendar.IsPrivate = isPrivate;
    Update(access, calendar);
  }

  public static void SetReIndexFlag(Access access, Guid id) {
    string queryString = Queries.Calendar.SetReIndexFlagQuery;
    Parameters parameters = new Parameters();
    parameters.Add("@id", id);
    access.ExecuteCommand(queryString, parameters, 30);
  }

  /// <summary>
  /// Runs the owners query for the given user; the rows it reads are the SharedCalendar links that
  /// ShareCalendar inserts.
  /// </summary>
  public static IList<Guid> GetSharedCalendarOwnerIDs(Access access, Guid userId) {
    Parameters parameters = new Parameters();
    parameters.Add("@userId", userId);
    return EntityDao.LoadAll<Guid>(
      access, Queries.Calendar.GetSharedCalendarOwners, parameters, 120);
  }

  /// <summary>
  /// Same single parameter as GetSharedCalendarOwnerIDs but against the subscribers query.
  /// </summary>
  public static IList<Guid> GetSubscribers(Access access, Guid userId) {
    Parameters parameters = new Parameters();
    parameters.Add("@userId", userId);
    return EntityDao.LoadAll<Guid>(
      access, Queries.Calendar.GetCalendarSubscribers, parameters, 120);
  }

  /// <summary>
  /// Creates one owner-to-subscriber link row. No lookup of an existing pair happens here before
  /// the insert.
  /// </summary>
  public static void ShareCalendar(Access access, Guid ownerId, Guid subscriberUserId) {
    SharedCalendar sharedCalendar = new SharedCalendar {
      OwnerId = ownerId,
      SubscriberUserId = subscriberUserId
    };
    EntityDao<SharedCalendar>.Insert(access, sharedCalendar);
  }

  /// <summary>
  /// The link row is first found by the owner/subscriber pair and then deleted as an entity. When
  /// no row matches, the loaded value goes to Delete unchanged, and the outcome rests on EntityDao.
  /// </summary>
  public static void UnShareCalendar(Access access, Guid ownerId, Guid subscriberUserId) {
    Parameters parameters = new Parameters();
    parameters.Add("@ownerId", ownerId);
    parameters.Add("@subscriberUserId", subscriberUserId);
    SharedCalendar sharedCalendar = EntityDao<SharedCalendar>.Load(access, Queries.Calendar.LoadByOwnerIdAndSubscriberUserId, parameters);
    EntityDao<SharedCalendar>.Delete(access, sharedCalendar);
  }

  /// <summary>
  /// All calendars the owners query returns for the given user and owner pair.
  /// </summary>
  public static IList<Calendar> ReadAll(Access access, Guid userId, Guid ownerId) {
    Parameters parameters = new Parameters();
    parameters.Add("@userId", userId);
    parameters.Add("@ownerId", ownerId);
    return EntityDao<Calendar>.LoadAll(access, Queries.Calendar.CalendarsFromUserQuery, parameters, 120);
  }

  /// <summary>
  /// Every calendar whose UID matches; more than one row can come back, which is why the result is
  /// a list.
  /// </summary>
  public static IList<Calendar> ReadAll(Access access, string uid) {
    Parameters parameters = new Parameters();
    parameters.Add("@uid", uid);
    return EntityDao<Calendar>.LoadAll(access, Queries.Calendar.CalendarsFromUID, parameters, 120);
  }

  /// <summary>
  /// Chooses one of four queries from the entity, its parent and the level, always binding the
  /// entity type, entity id, time window and user. Example: a Company at EntityLevel.One with no
  /// parent uses the company deep query; the same Company at any other level falls through to the
  /// plain entity query.
  /// </summary>
  public static IList<Calendar> ReadAll(Access access, Entity entity, Entity parentEntity, EntityLevel level,
    DateTime startTime, DateTime endTime, Guid userId) {
    Parameters parameters = new Parameters();
    parameters.Add("@entityType", entity.EntityType.ToString());
    parameters.Add("@entityId", entity.Id);
    parameters.Add("@startTime", startTime);
    parameters.Add("@endTime", endTime);
    parameters.Add("@userId", userId);
    string queryString;
    // A dashboard parent takes priority over every other branch, so a Company or Case under a
    // dashboard uses the parent query.
    if (parentEntity != null && parentEntity.EntityType == EntityType.Dashboard) {
      // The parent's type and id are only bound in this branch, so only the parent query can refer
      // to them.
      parameters.Add("@parentType", parentEntity.EntityType.ToString());
      parameters.Add("@parentId", parentEntity.Id);
      queryString = Queries.Calendar.CalendarsFromEntityParentQuery;
    } else if (entity.EntityType == EntityType.Company && level == EntityLevel.One) {
      queryString = Queries.Calendar.CalendarsFromCompanyDeepQuery;
    } else if (entity.EntityType == EntityType.Case) {
      parameters.Add("@caseId", entity.Id);
      queryString = Queries.Calendar.ListIdByCaseQuery;

    } else {
      queryString = Queries.Calendar.CalendarsFromEntityQuery;
    }

    return EntityDao<Calendar>.LoadAll(access, queryString, parameters, 120);
  }

  /// <summary>
  /// Mirrors the dashboard rule of the entity ReadAll, but binds no time window and no user.
  /// latestNumber is passed to the LoadAll overload that takes a row count.
  /// </summary>
  public static IList<Calendar> ReadTopLatest(Access access, Entity entity, Entity parentEntity, int latestNumber) {
    if (parentEntity != null && parentEntity.EntityType == EntityType.Dashboard) {
      Parameters parametersWithParent = new Parameters();
      parametersWithParent.Add("@parentType", parentEntity.EntityType.ToString());
      parametersWithParent.Add("@parentId", parentEntity.Id);
      parametersWithParent.Add("@entityType", entity.EntityType.ToString());
      parametersWithParent.Add("@entityId", entity.Id);
      return EntityDao<Calendar>.LoadAll(access, latestNumber, Queries.Calendar.LatestCalendarsFromEntityParentQuery,
        parametersWithParent, 120);
    }
    Parameters parameters = new Parameters();
    parameters.Add("@entityType", entity.EntityType.ToString());
    parameters.Add("@entityId", entity.Id);
    return EntityDao<Calendar>.LoadAll(access, latestNumber, Queries.Calendar.LatestCalendarsFromEntityQuery, parameters, 120);
  }

  /// <summary>
  /// Returns the raw exception rows of one recurrence; Update deletes these rows, and the
  /// Recurrence overload below wraps them.
  /// </summary>
  private static IList<Calendar> GetRecurrenceExceptions(Access access, Guid recurrenceId) {
    Parameters parameters = new Parameters();
    parameters.Add("@recurrenceId", recurrenceId);
    return EntityDao<Calendar>.LoadAll(access, Queries.Calendar.ReadExceptions, parameters, 120);
  }

  /// <summary>
  /// Builds every CalendarLong for an owner in a date range using four batch queries that share the
  /// same three bound values, then joins them in memory through dictionaries. This avoids running
  /// per-calendar queries for reminders, relations and exceptions. Each query gets a fresh
  /// Parameters object because the previous one has already been handed to EntityDao.
  /// </summary>
  public static IList<CalendarLong> ReadAllCalendarLong(Access access, Guid ownerId, DateTime startTime, DateTime endTime) {
    string queryString = Queries.Calendar.LoadAllCalendarByUserIdAndDateRangeQuery;
    Parameters parameters = new Parameters();
    parameters.Add("@startDate", startTime);
    parameters.Add("@endDate", endTime);
    parameters.Add("@ownerId", ownerId);
    IList<Calendar> calendars = EntityDao.LoadAll<Calendar>(access, queryString, parameters, 120);

    // Deduplicate calendars
    IList<Calendar> distinctCalendars = new List<Calendar>();
    // When the calendar query returns the same Id more than once, only the first row is kept and
    // query order is preserved.
    ISet<Guid> calendarIds = new HashSet<Guid>();
    foreach (Calendar calendar in calendars) {
      if (calendarIds.Add(calendar.Id)) {
        distinctCalendars.Add(calendar);
      }
    }

    // Load item relations where right type is 'calendar'
    parameters = new Parameters();
    queryString = Queries.Calendar.LoadAllCalendarItemRelationByUserIdAndDateRangeQuery;
    parameters.Add("@startDate", startTime);
    parameters.Add("@endDate", endTime);
    parameters.Add("@ownerId", ownerId);
    IList<ItemRelation> itemRelations = EntityDao.LoadAll<ItemRelation>(
      access, queryString, parameters, 120);

    // Load all recurrences
    parameters = new Parameters();
    queryString = Queries.Calendar.LoadAllCalendarRecurrenceByUserIdAndDateRangeQuery;
    parameters.Add("@startDate", startTime);
    parameters.Add("@endDate", endTime);
    parameters.Add("@ownerId", ownerId);
    IList<Recurrence> recurrences = EntityDao.LoadAll<Recurrence>(
      access, queryString, parameters, 120);

    // Load all reminders
    parameters = new Parameters();
    queryString = Queries.Calendar.LoadAllCalendarReminderByUserIdAndDateRangeQuery;
    parameters.Add("@startDate", startTime);
    parameters.Add("@endDate", endTime);
    parameters.Add("@ownerId", ownerId);
    IList<Reminder> reminders = EntityDao.LoadAll<Reminder>(
      access, queryString, parameters, 120);

   // Group item relations by calendar id
   var calendarIdToItemRelationsMapping = new Dictionary<Guid, ISet<ItemRelation>>();
   foreach (ItemRelation itemRelation in itemRelations) {
     if (!calendarIdToItemRelationsMapping.TryGetValue(itemRelation.RightId, out var calendarItemRelations)) {
       calendarItemRelations = new HashSet<ItemRelation>();
       calendarIdToItemRelationsMapping.Add(itemRelation.RightId, calendarItemRelations);
     }
     calendarItemRelations.Add(itemRelation);
   }

   // Group exceptions by recurrence id in one loop, rather than calling GetRecurrenceExceptions() for each recurrence
   var recurrenceIdToExceptionsMapping = new Dictionary<Guid, ISet<Calendar>>();
   // Exceptions are taken from the calendar rows already loaded, so only exception rows that the
   // first query returned for this owner and range are attached to a recurrence.
   foreach (Calendar calendar in distinctCalendars) {
     // A row counts as an exception only when it has a recurrence id and its type is ChangedOccurrence or
     // DeletedOccurrence; the series master (Pattern) and plain appointments stay out of this map.
     if (calendar.RecurrenceId != Guid.Empty && (calendar.RecurrenceType == RecurrenceType.ChangedOccurrence || calendar.RecurrenceType == RecurrenceType.DeletedOccurrence)) {
       if (!recurrenceIdToExceptionsMapping.TryGetValue(calendar.RecurrenceId, out var recurrenceExceptions)) {
         recurrenceExceptions = new HashSet<Calendar>();
         recurrenceIdToExceptionsMapping.Add(calendar.RecurrenceId, recurrenceExceptions);
       }
       recurrenceExceptions.Add(calendar);
     }
   }

   // Group reminders by calendar id
   var calendarIdToReminderMapping = new Dictionary<Guid, ISet<Reminder>>();
   foreach (var reminder in reminders) {
     if (!calendarIdToReminderMapping.TryGetValue(reminder.CalendarId, out var calendarReminders)) {
       calendarReminders = new HashSet<Reminder>();
       calendarIdToReminderMapping.Add(reminder.CalendarId, calendarReminders);
     }
     calendarReminders.Add(reminder);
   }

   // Check for recurrences to add reminders, item relations, etc.
   var recurrenceIdToObject = new Dictionary<Guid, Recurrence>();
   using (new MeasureExecutionTime("Mapping recurrences")) {
     foreach (Recurrence recurrence in recurrences) {
       // The indexer assignment lets a repeated recurrence id overwrite the earlier entry instead
       // of throwing as Add would.
       recurrenceIdToObject[recurrence.Id] = recurrence;
       // Replaces each recurrence's exception list with one built from the maps, so no further
       // database work is done here.
       recurrence.RecurrenceExceptions = GetRecurrenceExceptions(recurrence.Id, recurrenceIdToExceptionsMapping, calendarIdToItemRelationsMapping, calendarIdToReminderMapping);
     }
   }

    var calendarLongs = new List<CalendarLong>();
    // Exceptions (ChangedOccurrence/DeletedOccurrence rows) are never returned as top-level entries; they appear only
    // inside their recurrence's RecurrenceExceptions, built in the mapping step above.
    foreach (Calendar calendar in distinctCalendars) {
      if (calendar.RecurrenceType != RecurrenceType.ChangedOccurrence && calendar.RecurrenceType != RecurrenceType.DeletedOccurrence) {
        // A calendar whose RecurrenceId has no loaded recurrence, including Guid.Empty, gets
        // Recurrence null. Reminders and ItemRelations are never null because the helpers return
        // empty lists. Calendars that share a RecurrenceId share the same Recurrence object.
        var calendarLong = new CalendarLong {
          Calendar = calendar,
          ItemRelations = GetItemRelations(calendarIdToItemRelationsMapping, calendar.Id),
          Recurrence = GetRecurrenceById(recurrenceIdToObject, calendar.RecurrenceId),
          Reminders = GetReminders(calendarIdToReminderMapping, calendar.Id)
        };
        calendarLongs.Add(calendarLong);
      }
    }

    return calendarLongs;
  }

  /// <summary>
  /// Returns a new list copied from the set, or an empty list when the calendar has no relations,
  /// so callers can enumerate without a null check.
  /// </summary>
  private static IList<ItemRelation> GetItemRelations(IDictionary<Guid, ISet<ItemRelation>> calendarIdToItemRelationsMapping, Guid id) {
    if (!calendarIdToItemRelationsMapping.TryGetValue(id, out var relations)) {
      return new List<ItemRelation>();
    }
    return relations.ToList();
  }

  /// <summary>
  /// TryGetValue leaves the out value at its default, so an unknown id, Guid.Empty included, yields
  /// null.
  /// </summary>
  private static Recurrence GetRecurrenceById(IDictionary<Guid, Recurrence> recurrencesMapping, Guid id) {
    recurrencesMapping.TryGetValue(id, out var recurrence);
    return recurrence;
  }

  /// <summary>
  /// Same contract as GetItemRelations: a fresh list, or an empty one when the calendar has no
  /// reminders.
  /// </summary>
  private static IList<Reminder> GetReminders(IDictionary<Guid, ISet<Reminder>> calendarIdToReminderMapping, Guid id) {
    if (!calendarIdToReminderMapping.TryGetValue(id, out var reminders)) {
      return new List<Reminder>();
    }
    return reminders.ToList();
  }

  /// <summary>
  /// Full single-calendar load with one query per part. Unlike Get, it loads the recurrence for
  /// every recurring type and, for series rows, appends the exception entries to the recurrence's
  /// existing RecurrenceExceptions list instead of replacing it.
  /// </summary>
  public static CalendarLong Read(Access access, Guid calendarId) {
    var calendarLong = new CalendarLong();
    // load calendar, mapping has 1:1 ratio
    calendarLong.Calendar = EntityDao<Calendar>.Read(access, calendarId);

    // not found, return null
    if (calendarLong.Calendar == null) {
      return null;
    }

    // load recurrence
    if (calendarLong.Calendar.RecurrenceType != RecurrenceType.Null) {
      // ChangedOccurrence and DeletedOccurrence rows also load the recurrence they belong to, but only series rows (not
      // ChangedOccurrence or DeletedOccurrence) gather the exception list, so an exception never lists its siblings.
      calendarLong.Recurrence = EntityDao<Recurrence>.Read(access, calendarLong.Calendar.RecurrenceId);

      if (calendarLong.Calendar.RecurrenceType != RecurrenceType.ChangedOccurrence && calendarLong.Calendar.RecurrenceType != RecurrenceType.DeletedOccurrence) {
        foreach (RecurrenceException recurrenceException in GetRecurrenceExceptions(access, calendarLong.Recurrence)) {
          calendarLong.Recurrence.RecurrenceExceptions.Add(recurrenceException);
        }
      }
    }

    // load reminder
    calendarLong.Reminders = ReminderOps.ReadAll(access, calendarId);

    // load item relations
    calendarLong.ItemRelations =
      ItemRelationOps.LoadAll(access, ItemType.Calendar, calendarId);

    return calendarLong;
  }

  /// <summary>
  /// In-memory counterpart of the Access overload, used by ReadAllCalendarLong. Only
  /// ChangedOccurrence rows receive reminders and relations. DeletedOccurrence rows carry just the
  /// Calendar and set Deleted to true. Unlike the Access overload, it does not set
  /// CalendarLong.Recurrence. Example: a recurrence with one changed and one deleted occurrence
  /// yields two entries, and only the first has reminders and relations looked up.
  /// </summary>
  private static IList<RecurrenceException> GetRecurrenceExceptions(
    Guid recurrenceId, IDictionary<Guid, ISet<Calendar>> calendarsMap,
    IDictionary<Guid, ISet<ItemRelation>> itemRelationsMap, IDictionary<Guid, ISet<Reminder>> remindersMap) {

    IList<RecurrenceException> recurrenceExceptions = new List<RecurrenceException>();

    // When there are no exceptions for a particular recurrence, don't expect to find anything in the mapping
    if (calendarsMap.TryGetValue(recurrenceId, out var recurrenceCalendars)) {
      foreach (var recurrenceCalendar in recurrenceCalendars) {
        var calendarLong = new CalendarLong {
          Calendar = recurrenceCalendar,
        };

        if (recurrenceCalendar.RecurrenceType == RecurrenceType.ChangedOccurrence) {
          calendarLong.Reminders = GetReminders(remindersMap, recurrenceCalendar.Id);
          calendarLong.ItemRelations = GetItemRelations(itemRelationsMap, recurrenceCalendar.Id);
        }

        var recurrenceException = new RecurrenceException() {
          Deleted = recurrenceCalendar.RecurrenceType == RecurrenceType.DeletedOccurrence,
          OriginalDate = recurrenceCalendar.OriginalDate,
          CalendarLong = calendarLong
        };
        recurrenceExceptions.Add(recurrenceException);
      }
    }
    return recurrenceExceptions;
  }

  /// <summary>
  /// Database counterpart used by Read. Each exception's CalendarLong points back at the shared
  /// recurrence object, and a ChangedOccurrence costs two further queries for its reminders and
  /// relations.
  /// </summary>
  private static IList<RecurrenceException> GetRecurrenceExceptions(Access access, Recurrence recurrence) {
    IList<RecurrenceException> recurrenceExceptions = new List<RecurrenceException>();
    IList<Calendar> exceptions = GetRecurrenceExceptions(access, recurrence.Id);

    foreach (var exception in exceptions) {
      var calendarLong = new CalendarLong {
        Calendar = exception,
        Recurrence = recurrence
      };

      if (exception.RecurrenceType == RecurrenceType.ChangedOccurrence) {
        calendarLong.Reminders = ReminderOps.ReadAll(access, exception.Id);
        calendarLong.ItemRelations = ItemRelationOps.LoadAll(access, ItemType.Calendar, exception.Id);
      }

      var recurrenceException = new RecurrenceException() {
        Deleted = exception.RecurrenceType == RecurrenceType.DeletedOccurrence,
        OriginalDate = exception.OriginalDate,
        CalendarLong = calendarLong
      };
      recurrenceExceptions.Add(recurrenceException);
    }
    return recurrenceExceptions;
  }

  /// <summary>
  /// The calendar is looked up by UID; when none is found the call does nothing and raises no
  /// error.
  /// </summary>
  public static void UpdateMeetingStatus(Access access, string uid, MeetingStatus status) {
    Parameters parameters = new Parameters();
    parameters.Add("@uid", uid);
    var calendar = EntityDao<Calendar>.Load(access, Queries.Calendar.LoadByUID, parameters);
    if (calendar != null) {
      calendar.MeetingStatus = status;
      Update(access, calendar);
    }
  }

  /// <summary>
  /// Both timestamps are set to UtcNow just before the insert, and the id returned by the insert is
  /// passed back to the caller.
  /// </summary>
  private static Guid SaveCalendar(Access access, Calendar calendar) {
    calendar.CreatedOn = DateTime.UtcNow;
    calendar.ModifiedOn = DateTime.UtcNow;
    return EntityDao<Calendar>.Insert(access, calendar);
  }

  /// <summary>
  /// Reminders and ItemRelations are enumerated directly, so both must be non-null here. Only a
  /// Pattern calendar inserts a new Recurrence; every other type keeps the RecurrenceId it arrives
  /// with. The child rows are re-pointed at the new calendar id before they are written, and the
  /// same CalendarLong, now carrying that id, is returned.
  /// </summary>
  public static CalendarLong Insert(Access access, CalendarLong calendarLong, ItemNew itemNew) {
    // insert recurrence for new recurrence
    if (calendarLong.Calendar.RecurrenceType == RecurrenceType.Pattern) {
      calendarLong.Calendar.RecurrenceId = EntityDao<Recurrence>.Insert(access, calendarLong.Recurrence);
    }

    // insert calendar, make sure it should be after recurrence, otherwise recurrence index won't be updated
    calendarLong.Calendar.Id = SaveCalendar(access, calendarLong.Calendar);

    // insert reminders
    foreach (var reminder in calendarLong.Reminders) {
      reminder.CalendarId = calendarLong.Calendar.Id;
    }
    ReminderOps.Update(access, calendarLong.Calendar.Id, calendarLong.Reminders);

    // insert item relations
    foreach (var itemRelation in calendarLong.ItemRelations) {
      itemRelation.RightId = calendarLong.Calendar.Id;
    }
    ItemRelationOps.Insert(access, calendarLong.ItemRelations);

    // insert item new
    if (itemNew != null) {
      itemNew.ItemId = calendarLong.Calendar.Id;
      // Looks for an existing ItemNew by type, item, user and direction so that an existing row is
      // merged rather than duplicated.
      var previousItemNew = ItemNewBase.Load(access, itemNew.ItemType, itemNew.ItemId, itemNew.UserId, itemNew.Direction);
      if (previousItemNew != null) {
        // IsKnown can be raised but never cleared by this merge. For example, stored true with
        // incoming false stays true, while stored false with incoming true becomes true. IsRead
        // always takes the incoming value.
        if (!previousItemNew.IsKnown) {
          previousItemNew.IsKnown = itemNew.IsKnown;
        }
        previousItemNew.IsRead = itemNew.IsRead;
        EntityDao<ItemNew>.Update(access, previousItemNew);
      } else {
        ItemNewOps.Insert(access, itemNew);
      }
    }

    return calendarLong;
  }

  /// <summary>
  /// Every calendar write in this class goes through here, so ModifiedOn is refreshed on each one.
  /// </summary>
  public static void Update(Access access, Calendar calendar) {
    calendar.ModifiedOn = DateTime.UtcNow;
    EntityDao<Calendar>.Update(access, calendar);
  }

  /// <summary>
  /// Reads the stored row first so the comment, recurrence and exception checks compare against
  /// pre-update values. The method then writes the recurrence, reminders, calendar, ItemNew and
  /// relations in that order, and last deletes old exceptions. Any failure is logged at debug level
  /// and rethrown.
  /// </summary>
  public static CalendarLong Update(Access access, CalendarLong calendarLong) {
    try {
      // read fresh calendar for comment update
      var freshCalendar = EntityDao<Calendar>.Read(access, calendarLong.Calendar.Id);
      // For example, a stored comment A replaced by B or cleared to Guid.Empty deletes file A,
      // while a stored Guid.Empty deletes nothing.
      if (freshCalendar.CommentId != Guid.Empty && freshCalendar.CommentId != calendarLong.Calendar.CommentId) {
        EntityDao<BinaryFile>.Delete(access, freshCalendar.CommentId);
      }

      // handle recurrence
      calendarLong.Calendar.RecurrenceId = RecurrenceOps.Update(access, freshCalendar, calendarLong.Recurrence);

      // handle reminders
      ReminderOps.Update(access, calendarLong.Calendar.Id, calendarLong.Reminders);

      // then update calendar
      Update(access, calendarLong.Calendar);

      // handle item new for status propagation to the server
      ItemNew itemNew = ItemNewBase.Load(access, ItemType.Calendar, calendarLong.Calendar.Id, calendarLong.Calendar.OwnerId, ItemDirection.In);
      if (itemNew != null) {
        // Known means at least one relation is not flagged as removed; null or all-removed
        // relations mean not known.
        var isKnown = calendarLong.ItemRelations != null && calendarLong.ItemRelations.Any(ir => !ir.IsRemoved);
        // Writes only when the known state changes or the row was marked read, and always leaves
        // it unread. Example: stored IsKnown false and IsRead false with one live relation becomes
        // known and unread and is saved; an unchanged, unread row is not written.
        if (itemNew.IsKnown != isKnown || itemNew.IsRead) {
          itemNew.IsKnown = isKnown;
          itemNew.IsRead = false;
          ItemNewOps.Update(access, itemNew);
        }
      }

      // handle item relations
      // If any changes, i.e. added or removed, use isRemoved field to differentiate
      if (calendarLong.ItemRelations != null) {
        foreach (var itemRelation in calendarLong.ItemRelations) {
          // Removal is tested first, so a new relation that is also flagged removed goes to
          // Delete, not Insert. Existing relations that are not flagged are left untouched.
          if (itemRelation.IsRemoved) {
            ItemRelationOps.Delete(access, itemRelation.LeftType, itemRelation.LeftId, itemRelation.RightType, itemRelation.RightId);
          }
          else if (itemRelation.Id == Guid.Empty) {
            ItemRelationOps.Insert(access, itemRelation);
          }
        }
      }

      // if the original calendar is a recurrence
      // need to check any exceptions it has, delete them
      // if exceptions are desired, they will be submitted in the callLong object
      if (freshCalendar.RecurrenceType == RecurrenceType.Pattern) {
        // Uses the stored RecurrenceId and the stored type, so exceptions of the series as it was
        // before this update are deleted.
        foreach (Calendar exception in GetRecurrenceExceptions(access, freshCalendar.RecurrenceId)) {
          EntityDao<Calendar>.Delete(access, exception);
        }
      }

      return calendarLong;
    } catch (Exception e) {
      Logger.LogDebug(e, "Failed to update calendar in Calendar Ops");
      // A bare throw rethrows the original exception with its stack trace after it is logged.
      throw;
    }
  }

  /// <summary>
  /// The enum name is bound as the index state to select, and the timing scope covers the query and
  /// the row mapping.
  /// </summary>
  public static IList<CalendarIndex> GetCalendarsForIndex(Access access, DBIndexUpdateMethod indexUpdate) {
    using (new MeasureExecutionTime(string.Format("CalGetForIndex: {0}", indexUpdate))) {
      Parameters parameters = new Parameters();
      var loadQuery = Queries.Calendar.CalendarIndexItemLoadByIndexUpdateQuery;
      parameters.Add("@IndexUpdateCompleted", indexUpdate.ToString());
      return EntityDao.LoadAll<CalendarIndex>(access, loadQuery, parameters, 120);
    }
  }

  /// <summary>
  /// Binds both the Complete and the ReIndex names; how the query combines the two states is up to
  /// the query.
  /// </summary>
  public static IList<Guid> GetAllRequireIndexCalendarIds(Access access) {
    var queryString = Queries.Calendar.GetAllRequireIndexCalendarIdsQuery;
    Parameters parameters = new Parameters();
    parameters.Add("@IndexUpdateCompleted", DBIndexUpdateMethod.Complete.ToString());
    parameters.Add("@ReIndexRequired", DBIndexUpdateMethod.ReIndex.ToString());
    return EntityDao.LoadAll<Guid>(access, queryString, parameters, 120);
  }

  /// <summary>
  /// Lighter than Read: the recurrence is loaded only for Pattern rows, exceptions are never
  /// gathered, and occurrence rows come back with Recurrence null.
  /// </summary>
  public static CalendarLong Get(Access access, Guid id) {
    var calendarLong = new CalendarLong();
    // load calendar, mapping has 1:1 ratio
    calendarLong.Calendar = EntityDao<Calendar>.Read(access, id);

    // not found, return null
    if (calendarLong.Calendar == null) {
      return null;
    }

    // load recurrence
    if (calendarLong.Calendar.RecurrenceType == RecurrenceType.Pattern) {
      calendarLong.Recurrence = EntityDao<Recurrence>.Read(access, calendarLong.Calendar.RecurrenceId);
    }

    // load reminder
    calendarLong.Reminders = ReminderOps.ReadAll(access, id);

    // load item relations
    calendarLong.ItemRelations = ItemRelationOps.LoadAll(access, ItemType.Calendar, id);

    return calendarLong;
  }

  /// <summary>
  /// Sync-connector variant of Update(CalendarLong). The recurrence is rewritten only for Pattern
  /// calendars, otherwise the incoming RecurrenceId is written unchanged. No ItemNew is touched and
  /// no old exceptions are deleted.
  /// </summary>
  public static CalendarLong UpdateSyncedItem(Access access, CalendarLong calendarLong) {
    try {
      // read fresh calendar for comment update
      var freshCalendar = EntityDao<Calendar>.Read(access, calendarLong.Calendar.Id);
      if (freshCalendar.CommentId != Guid.Empty && freshCalendar.CommentId != calendarLong.Calendar.CommentId) {
        EntityDao<BinaryFile>.Delete(access, freshCalendar.CommentId);
      }

      // handle recurrence
      if (calendarLong.Calendar.RecurrenceType == RecurrenceType.Pattern) {
        calendarLong.Calendar.RecurrenceId = RecurrenceOps.Update(access, freshCalendar, calendarLong.Recurrence);
      }

      // handle reminders
      ReminderOps.Update(access, calendarLong.Calendar.Id, calendarLong.Reminders);

      // then update calendar
      Update(access, calendarLong.Calendar);

      // handle item relations
      // If any changes, i.e. added or removed, use isRemoved field to differentiate
      if (calendarLong.ItemRelations != null) {
        foreach (var itemRelation in calendarLong.ItemRelations) {
          if (itemRelation.IsRemoved) {
            ItemRelationOps.Delete(access, itemRelation.LeftType, itemRelation.LeftId, itemRelation.RightType, itemRelation.RightId);
          } else if (itemRelation.Id == Guid.Empty) {
            ItemRelationOps.Insert(access, itemRelation);
          }
        }
      }
      return calendarLong;
    } catch (Exception e) {
      Logger.LogDebug(e, "Failed to update calendar to the corresponding longs from the sync connector");
      throw;
    }
  }

  public static Calendar DeleteSyncedItem(Access access, Guid calendarId) {
    try {
      // The soft delete and the ItemNew rewrites share one transaction, so a failure in either
      // rolls back both.
      access.BeginTransaction();
      var calendar = EntityDao<Calendar>.Read(access, calendarId);

      // A missing calendar rolls back the empty transaction and returns null instead of throwing.
      if (calendar == null) {
        access.RollbackTransaction();
        return null;
      }

      // Soft delete: the row stays and only IsRemoved is set, then written through Update so
      // ModifiedOn is refreshed too.
      calendar.IsRemoved = true;
      Update(access, calendar);

      // Write the ItemNews back so each gets a new Timestamp. Their own IsRemoved stays 0: the
      // item-new reads keep only live rows and take IsRemoved from the calendar, so the next sync
      // sees the soft delete.
      foreach (ItemNew itemNew in ItemNewOps.LoadAll(access, calendar.Id, ItemType.Calendar)) {
        ItemNewOps.Update(access, itemNew);
      }
      access.CommitTransaction();
      return calendar;
    } catch (Exception e) {
      access.RollbackTransaction();
      Logger.LogError(e, "Failed to do soft-delete for calendar from connector sync");
      throw;
    }
  }

  public static Guid GetAppointmentId(Access access, Guid recurrenceId) {
    string query = Queries.Calendar.SelectAppointmentIdByRecurrenceIdQuery;
    var prms = new Parameters { { "@recurrenceId", recurrenceId } };
    // Query runs on the Access, and DataBroker then reads its result from that same Access, so the
    // two calls must stay in this order on one Access.
    access.Query(query, prms);
    return DataBroker.LoadListOne<Guid>(access);
  }

  public static IList<Guid> GetRecurrenceExceptionIds(Access access, Guid recurrenceId) {
    string query = Queries.Calendar.SelectCalendarIdByRecurrenceIdQuery;
    var prms = new Parameters { { "@recurrenceId", recurrenceId } };
    access.Query(query, prms);
    // Returns every id the query yields for the recurrence, rather than a single value as
    // GetAppointmentId does.
    return DataBroker.LoadList<Guid>(access);
  }

  public static DateTime GetOriginalStartTime(Access access, Guid id) {
    string query = Queries.Calendar.SelectOriginalStartTimeQuery;
    var prms = new Parameters { { "@id", id } };
    access.Query(query, prms);
    // Same Query-then-read pattern, producing one DateTime value for the calendar id.
    return DataBroker.LoadListOne<DateTime>(access);
  }

  public static Guid GetRecurrenceId(Access access, Guid id) {
    string query = Queries.Calendar.SelectRecurrenceIdQuery;
    var prms = new Parameters { { "@id", id } };
    access.Query(query, prms);
    // Same pattern, producing the RecurrenceId stored for the given calendar id.
    return DataBroker.LoadListOne<Guid>(access);
  }

} // class
} // namespace
