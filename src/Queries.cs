/*
 * Holds the SQL text that the calendar data-access classes run, as constant strings with @-named
 * parameters, grouped by the table each mostly returns. Most queries hide soft-deleted rows with
 * an IsRemoved=0 test on each table they read. Many reach a user's appointments through ItemNew
 * rows with ItemType 'Calendar' or through ItemRelation links whose RightType is 'Calendar'. A
 * caller picks a query, fills a Parameters object under the same names as the @ placeholders, and
 * passes both to an EntityDao load, as RecurrenceOps and ReminderOps do.
 */
using System;
using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Calendar
{
    public class Queries
    {
        public class Calendar
        {
            /// <summary>
            /// Get all userId that shared calendar with this userId
            /// </summary>
            public const string GetSharedCalendarOwners =
                @"
                    SELECT OwnerId
                    FROM SharedCalendar
                    WHERE SubscriberUserId = @userId And IsRemoved=0
                ";

            /// <summary>
            /// Get all userId that this userId shared calendar with
            /// </summary>
            public const string GetCalendarSubscribers =
                @"
                    SELECT SubscriberUserId
                    FROM SharedCalendar
                    WHERE OwnerId = @userId And IsRemoved=0
                ";

            /// <summary>
            /// Get SharedCalendar and its permission using ownerId and subscriberUserId
            /// </summary>
            public const string LoadByOwnerIdAndSubscriberUserId =
                @"
                    SELECT * FROM SharedCalendar WHERE OwnerId = @ownerId AND SubscriberUserId = @subscriberUserId And IsRemoved=0
                ";

            /// <summary>
            /// This query returns a list of all calendar items with user information 
            /// which is newer than last sync time for a given user.
            /// </summary>
            public const string ReadCalendarItemNewList =
                @"
                    SELECT i.ItemId,i.ItemType,i.UserId, i.Direction, i.IsKnown,i.IsRead,i.Timestamp, c.IsRemoved
                    FROM ItemNew i LEFT JOIN Calendar c on i.ItemId=c.Id
                    WHERE i.ItemType='Calendar' AND i.Timestamp > @lastSyncTime AND UserId=@userId AND i.IsRemoved=0
                ";



            /// <summary>
            /// This query returns calendar item with user information 
            /// for a given item and user.
            /// </summary>
            public const string ReadCalendarItemNew =
                @"
                    SELECT i.ItemId,i.ItemType,i.UserId, i.Direction, i.IsKnown,i.IsRead,i.Timestamp, c.IsRemoved
                    FROM ItemNew i LEFT JOIN Calendar c on i.ItemId=c.Id
                    WHERE i.ItemType='Calendar' AND ItemId = @itemId AND UserId=@userId AND i.IsRemoved=0
                ";

            /// <summary>
            /// This query simply returns all calendars for a given user
            /// </summary>
            public const string CalendarsFromUserQuery =
                @"
                SELECT	C.*
                FROM	Calendar C INNER JOIN ItemNew I ON
                        C.Id=I.ItemId AND I.ItemType='Calendar'
                WHERE	I.UserId=@userId AND I.IsRemoved=0 AND C.OwnerID=@ownerId
            ";

            /// <summary>
            /// Looks a row up by its Uid column. Unlike most reads here it has no IsRemoved test,
            /// so soft-removed rows come back too.
            /// </summary>
            public const string CalendarsFromUID =
                @"
                SELECT	* FROM Calendar WHERE Uid = @uid
            ";

            /// <summary>
            /// This query returns all calendars for a given entity within date range
            /// </summary>
            public const string CalendarsFromEntityQuery =
                @"
                SELECT DISTINCT C.*
                FROM Calendar C, ItemRelation IR
                WHERE IR.LeftType=@entityType AND IR.LeftId=@entityId AND
                    IR.IsRemoved=0 AND IR.RightType = 'Calendar' AND
                    C.Id=IR.RightId AND 
                    C.StartTime >= @startTime AND C.EndTime < @endTime AND C.IsRemoved=0
                ORDER BY C.StartTime DESC
            ";

            public const string CalendarsFromOpportunityQuery =
                @"
                SELECT DISTINCT C.*
                FROM Calendar C, OpportunityToCalendar OC
                WHERE OC.OpportunityId = @opportunityId AND C.Id = OC.CalendarId AND
                    C.StartTime >= @startTime AND C.EndTime < @endTime AND C.IsRemoved=0
                ORDER BY C.StartTime DESC
            ";

            /// <summary>
            /// This query returns calendars for given company with its contact within date range
            /// </summary>
            public const string CalendarsFromCompanyDeepQuery =
                @"
                Select DISTINCT C.* From Calendar C
                Left Join ItemRelation IR
                ON C.Id = IR.RightId
                Left Join
                (
                    Select ER.RightType EntityType,ER.RightId EntityId From EntityRelation ER
                    Left Join Contact C
                    ON ER.RightId = C.Id
                    Where ER.Type='Business' And ER.LeftType='Company' And ER.LeftId=@entityId And ER.RightType='Contact' 
                    And ER.IsRemoved=0 And C.IsRemoved=0 And C.OwnerId=@userId
                    UNION
                    Select ER.RightType EntityType,ER.RightId EntityId From EntityRelation ER
                    Left Join SharedEntity SE
                    ON ER.RightId = SE.EntityId
                    Where ER.Type='Business' And ER.LeftType='Company' And ER.LeftId=@entityId And ER.RightType='Contact' 
                    And ER.IsRemoved=0 And SE.EntityType='Contact' And SE.IsRemoved=0 And SE.UserId=@userId
                    UNION
                    Select 'Company' EntityType, @entityId EntityId
                ) Entity
                ON IR.Leftid = Entity.EntityId
                Where IR.IsRemoved = 0 AND IR.LeftType= Entity.EntityType And IR.RightType='Calendar'
                      AND C.StartTime >= @startTime AND C.EndTime < @endTime And C.IsRemoved=0
                ORDER BY C.StartTime DESC
            ";

            /// <summary>
            /// This query returns the latest calendars for a given entity
            /// </summary>
            public const string LatestCalendarsFromEntityQuery =
                @"
                SELECT  distinct C.*
                FROM Calendar C, ItemRelation IR
                WHERE IR.LeftType=@entityType AND IR.LeftId=@entityId AND
                    IR.IsRemoved=0 AND IR.RightType = 'Calendar' AND
                    C.Id=IR.RightId AND C.IsRemoved=0
                ORDER BY C.Timestamp DESC
                ";

            /// <summary>
            /// This query returns exceptions for a given recurrence
            /// </summary>
            public const string ReadExceptions =
                "SELECT * FROM Calendar C" +
                @"
                    WHERE (C.RecurrenceType = 'ChangedOccurrence' or C.RecurrenceType = 'DeletedOccurrence')
                         AND C.RecurrenceId = @recurrenceId AND IsRemoved=0
                ";

            /// <summary>
            /// This queries returns a list of calendars for entity within date range with respect to parent
            /// </summary>
            public const string CalendarsFromEntityParentQuery =
                @"
                SELECT distinct C.* FROM 
                Calendar C
                LEFT JOIN ItemRelation pir
                ON C.Id = pir.RightId
                LEFT JOIN ItemRelation ir
                ON C.Id = ir.RightId
                WHERE pir.LeftType=@parentType AND pir.LeftId=@parentId
                AND pir.RightType='Calendar' AND pir.IsRemoved=0
                AND ir.LeftType=@entityType AND ir.LeftId=@entityId
                AND ir.RightType='Calendar' AND ir.IsRemoved=0 AND C.IsRemoved=0
                AND C.StartTime >= @startTime AND C.EndTime < @endTime
            ";

            /// <summary>
            /// This query returns latest calendars for entity
            /// </summary>
            public const string LatestCalendarsFromEntityParentQuery =
                @"
                SELECT distinct C.* FROM 
                Calendar C
                LEFT JOIN ItemRelation pir
                ON C.Id = pir.RightId
                LEFT JOIN ItemRelation ir
                ON C.Id = ir.RightId
                WHERE pir.LeftType=@parentType AND pir.LeftId=@parentId
                AND pir.RightType='Calendar' AND pir.IsRemoved=0
                AND ir.LeftType=@entityType AND ir.LeftId=@entityId
                AND ir.RightType='Calendar' AND ir.IsRemoved=0 AND C.IsRemoved=0
                ORDER BY C.Timestamp DESC
            ";

            public const string LoadAllCalendarByUserQuery =
                @"
                SELECT  C.*, Direction ItemNewDirection, I.IsKnown ItemNewIsKnown,
                        I.IsRead ItemNewIsRead, I.Timestamp ItemNewTimestamp,
                        I.Id ItemNewId, I.Version ItemNewVersion, I.IsRemoved ItemNewIsRemoved
                FROM    Calendar C, ItemNew I
                WHERE   UserId=@userId AND ItemType='Calendar' AND 
                        C.StartTime>@timestamp AND ItemId=C.Id AND
                        OwnerID=@ownerId AND I.IsRemoved=0 AND C.IsRemoved=0
                ORDER BY C.StartTime
            ";

            public const string LoadAllCalendarByUserIdAndDateRangeQuery =
                @"SELECT * FROM Calendar
                    WHERE StartTime>=@startDate AND
                          StartTime<@endDate AND
                          IsRemoved=0 AND OwnerId=@ownerId AND RecurrenceId='00000000-0000-0000-0000-000000000000'
                    UNION ALL
                    SELECT C.* FROM Calendar C Inner Join 
                    (
                        SELECT Id FROM Recurrence 
                        WHERE Range='NoEndDate' AND IsRemoved=0 AND StartTime<@endDate
                        UNION All
                        SELECT Id FROM Recurrence 
                        WHERE Range!='NoEndDate' AND IsRemoved=0 AND StartTime < @endDate AND EndTime > @startDate
                        UNION All
                        SELECT RecurrenceId FROM Calendar
                        WHERE StartTime>=@startDate AND
                          StartTime<@endDate AND
                          IsRemoved=0 AND OwnerId=@ownerId
                          AND RecurrenceType='ChangedOccurrence'
                    ) Recurrence
                    ON C.RecurrenceId = Recurrence.Id WHERE OwnerId=@ownerId AND IsRemoved=0"
            ;
            /// <summary>
            /// Same text as CalendarsFromUID above.
            /// </summary>
            public const string LoadByUID = @"SELECT * FROM Calendar WHERE Uid = @uid";

            public static readonly string UpdateIndexFieldQuery = @"
				UPDATE Calendar SET Index_Field = @indexField WHERE Id = @Id;
            ";

            /// <summary>
            /// Sets RequireIndex on one row. The query after it reads flagged live rows back in
            /// batches of at most 250, latest StartTime first. A larger backlog therefore takes
            /// repeated reads, each returning whatever rows are still flagged.
            /// </summary>
            public static readonly string SetReIndexFlagQuery = @"
                UPDATE Calendar SET RequireIndex = 1 WHERE Id = @Id;
            ";

            //This query will load items which require indexing.
            public static string CalendarIndexItemLoadByIndexUpdateQuery = @"
                SELECT  i.* FROM Calendar i
			    WHERE	RequireIndex = 1 AND IsRemoved = 0 Order By StartTime DESC LIMIT 250;
            ";

            /// <summary>
            /// Lists the ids of every flagged live row, in the same order as the batched read above
            /// but with no LIMIT.
            /// </summary>
            public static string GetAllRequireIndexCalendarIdsQuery = @"
                SELECT  i.Id FROM Calendar i
			    WHERE	RequireIndex = 1 AND IsRemoved = 0 Order By StartTime DESC;
            ";

            /// <summary>
            /// Returns ItemRelation rows that point at the same appointment set as
            /// LoadAllCalendarByUserIdAndDateRangeQuery, with its branches cut down to Id. The
            /// derived table named Calendar exposes only Id, so the unqualified RightType and
            /// IsRemoved in the outer WHERE refer to ItemRelation. Only live links of RightType
            /// 'Calendar' are kept.
            /// </summary>
            public const string LoadAllCalendarItemRelationByUserIdAndDateRangeQuery =
                @"SELECT * from ItemRelation Inner Join
                (
                    SELECT Id FROM Calendar
                    WHERE StartTime>=@startDate AND
                          StartTime<@endDate AND
                          IsRemoved=0 AND OwnerId=@ownerId AND RecurrenceId='00000000-0000-0000-0000-000000000000'
                    UNION ALL
                    SELECT C.Id FROM Calendar C Inner Join 
                    (
                        SELECT Id FROM Recurrence 
                        WHERE Range='NoEndDate' AND IsRemoved=0 AND StartTime<@endDate
                        UNION All
                        SELECT Id FROM Recurrence 
                        WHERE Range!='NoEndDate' AND IsRemoved=0 AND StartTime < @endDate AND EndTime > @startDate
                        UNION All
                        SELECT RecurrenceId FROM Calendar
                        WHERE StartTime>=@startDate AND
                          StartTime<@endDate AND
                          IsRemoved=0 AND OwnerId=@ownerId
                          AND RecurrenceType='ChangedOccurrence'
                    ) Recurrence
                    ON C.RecurrenceId = Recurrence.Id WHERE OwnerId=@ownerId AND IsRemoved=0
                ) Calendar
                ON ItemRelation.RightId = Calendar.Id
                WHERE RightType='Calendar' AND IsRemoved=0
                "
                ;

            public const string LoadAllCalendarRecurrenceByUserIdAndDateRangeQuery =
                @"SELECT distinct R.* from Recurrence R
                    LEFT JOIN Calendar C
                    ON R.Id = C.RecurrenceId
                    Inner Join
                    (
                        SELECT Id FROM Recurrence 
                        WHERE Range='NoEndDate' AND IsRemoved=0 AND StartTime<@endDate
                        UNION All
                        SELECT Id FROM Recurrence 
                        WHERE Range!='NoEndDate' AND IsRemoved=0 AND StartTime < @endDate AND EndTime > @startDate
                        UNION All
                        SELECT RecurrenceId Id FROM Calendar
                        WHERE StartTime>=@startDate AND
                          StartTime<@endDate AND
                          IsRemoved=0 AND OwnerId=@ownerId
                          AND RecurrenceType='ChangedOccurrence'
                    ) RangedRecurrence
                    On R.Id=RangedRecurrence.Id
                    WHERE C.OwnerId=@ownerId AND C.IsRemoved=0
                "
                ;

            /// <summary>
            /// Returns live reminders for the ranged appointments. Unlike the calendar version, its
            /// first branch has no RecurrenceId test, so series rows that start inside the window
            /// also match directly. DISTINCT * removes the repeats this overlap and UNION ALL
            /// create. The result holds the Reminder columns plus the derived Calendar Id.
            /// </summary>
            public const string LoadAllCalendarReminderByUserIdAndDateRangeQuery =
                @"SELECT distinct * from Reminder Inner Join
                (
                    SELECT Id FROM Calendar
                    WHERE StartTime>=@startDate AND
                          StartTime<@endDate AND
                          IsRemoved=0 AND OwnerId=@ownerId
                          AND IsRemoved=0
                    UNION ALL
                    SELECT C.Id FROM Calendar C Inner Join 
                    (
                        SELECT Id FROM Recurrence 
                        WHERE Range='NoEndDate' AND IsRemoved=0 AND StartTime<@endDate
                        UNION All
                        SELECT Id FROM Recurrence 
                        WHERE Range!='NoEndDate' AND IsRemoved=0 AND StartTime < @endDate AND EndTime > @startDate
                        UNION All
                        SELECT RecurrenceId FROM Calendar
                        WHERE StartTime>=@startDate AND
                          StartTime<@endDate AND
                          IsRemoved=0 AND OwnerId=@ownerId
                          AND RecurrenceType='ChangedOccurrence'
                    ) Recurrence
                    ON C.RecurrenceId = Recurrence.Id WHERE OwnerId=@ownerId AND IsRemoved=0
                ) Calendar
                ON Reminder.CalendarId = Calendar.Id
                Where Reminder.IsRemoved=0
                ";


            /// <summary>
            /// This query gets all possible statuses for a given timeframe
            /// </summary>
            public const string GetStatusesByUserIdByDates =
                @"
                SELECT OwnerId, STARTTIME, ENDTIME, VISUALSTATUSID
                FROM Calendar
                WHERE ISREMOVED = 0 AND StartTime < @endDate AND EndTime >= @startDate AND OwnerId=@userId
                ";

            public const string GetRecurrentItemsQueryByUserId = 
                @"SELECT  C.Id
                FROM    Calendar C, ItemNew I
                WHERE   UserId=@userId AND ItemType='Calendar' AND 
                                RecurrenceType = 'Pattern' AND ItemId=C.Id AND
                                C.IsRemoved=0 AND I.IsRemoved=0";

            /// <summary>
            /// Returns the series' master appointment of a recurrence
            /// </summary>
            public const string SelectAppointmentIdByRecurrenceIdQuery =
                @"SELECT Id FROM Calendar
                  WHERE RecurrenceId = @recurrenceId AND RecurrenceType = 'Pattern' AND IsRemoved = 0";

            /// <summary>
            /// Returns the ids of the changed and deleted occurrences of a recurrence
            /// </summary>
            public const string SelectCalendarIdByRecurrenceIdQuery =
                @"SELECT Id FROM Calendar
                  WHERE RecurrenceId = @recurrenceId AND IsRemoved = 0
                        AND RecurrenceType IN ('ChangedOccurrence', 'DeletedOccurrence')";

            public const string SelectOriginalStartTimeQuery =
                "SELECT OriginalDate FROM Calendar WHERE Id = @id";

            public const string SelectRecurrenceIdQuery =
                "SELECT RecurrenceId FROM Calendar WHERE Id = @id";

            /// <summary>
            /// This query returns all calendars related to a given case within date range
            /// </summary>
            public const string ListIdByCaseQuery =
                @"
                SELECT DISTINCT C.*
                FROM Calendar C, ItemRelation IR
                WHERE IR.LeftType='Case' AND IR.LeftId=@caseId AND
                    IR.IsRemoved=0 AND IR.RightType = 'Calendar' AND
                    C.Id=IR.RightId AND
                    C.StartTime >= @startTime AND C.EndTime < @endTime AND C.IsRemoved=0
                ORDER BY C.StartTime DESC
            ";

            /// <summary>
            /// The user's item-new rows for appointments stamped after the last sync time
            /// </summary>
            public const string ItemNewQueryByUserIdLastSyncTime = ReadCalendarItemNewList;
        }

        /// <summary>
        /// RecurrenceFromUserQuery has no DISTINCT. A series linked to several of the user's
        /// appointments, or to one appointment through several ItemNew rows, is returned once per
        /// match, and RecurrenceOps.ReadAll hands the rows back as they come.
        /// </summary>
        public class Recurrence
        {
            /// <summary>
            /// This query simply returns all recurrences for a given user
            /// </summary>
            public const string RecurrenceFromUserQuery =
                @"
                SELECT	R.*
                FROM	Calendar C INNER JOIN ItemNew I ON
                        C.Id=I.ItemId AND I.ItemType='Calendar' 
                        INNER JOIN Recurrence R ON C.RecurrenceId=R.Id
                WHERE	I.UserId=@userId AND I.IsRemoved=0
            ";
        }

        /// <summary>
        /// ListAllUpcomingReminders has no user or time filter. It returns every live reminder of
        /// an appointment that has a live ItemNew row, once per such row, with the appointment's
        /// StartTime appended so ReminderOps.GetUpcomingReminders can pick out the due ones in
        /// memory.
        /// </summary>
        public class Reminder
        {
            /// <summary>
            /// This query simply returns all reminders for a given calendar
            /// </summary>
            public const string ListAllRemindersFromCalendarQuery =
                "SELECT * FROM Reminder WHERE CalendarId=@calendarId AND IsRemoved=0";

            /// <summary>
            /// This query retrieves all the reminders with the start time of their calendar
            /// </summary>
            public const string ListAllUpcomingReminders =
                @"
                SELECT R.*, C.StartTime
                FROM    Calendar C INNER JOIN ItemNew I ON
                        C.Id=I.ItemId AND I.ItemType='Calendar' 
                        INNER JOIN Reminder R ON C.Id=R.CalendarId
                WHERE I.IsRemoved=0 AND R.IsRemoved=0
            ";
        }
    }
}
