/*
 * Stores and queries Google calendar header rows for a user and email address. Callers work with
 * GoogleCalendarHeaderLong, while the stored entity is GoogleCalendarHeader. SaveOrUpdate and Load
 * match a single row by user, id and email. LoadAll returns the headers found by the
 * LoadAllIfNotDeleted query, newest StartDate first, and raises LastModified from related
 * exception headers. The Delete overloads, MarkAsDeleted and ResetLastSync each load the matching
 * rows and then delete or update them one at a time.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.IO;
namespace PELDEBEX.ServerCluster.Calendar
{
    public class GoogleCalendarHeaderOps
    {
        /// <summary>
        /// This is an upsert keyed on user, id and email: with no match, a fresh entity is filled
        /// from calendarHeader and inserted; otherwise the loaded row is overwritten through
        /// SetCalendarHeader and updated.
        /// </summary>
        public static void SaveOrUpdate(Access access, GoogleCalendarHeaderLong calendarHeader)
        {
            var getParams = new Parameters();
            getParams.Add(Constants.ColumnUserId, calendarHeader.UserId);
            getParams.Add(Constants.ColumnId, calendarHeader.Id);
            getParams.Add(Constants.ColumnEmailAddress, calendarHeader.EmailAddress);

            var dbCalendarHeader = EntityDao<GoogleCalendarHeader>.Load(access, Queries.GoogleCalendarHeader.LoadByIdQuery, getParams);
            if (dbCalendarHeader == null)
            {
                dbCalendarHeader = new GoogleCalendarHeader();
                dbCalendarHeader.SetCalendarHeader(calendarHeader);

                EntityDao<GoogleCalendarHeader>.Insert(access, dbCalendarHeader);
            }
            else
            {
                dbCalendarHeader.SetCalendarHeader(calendarHeader);
                EntityDao<GoogleCalendarHeader>.Update(access, dbCalendarHeader);
            }
        }

        /// <summary>
        /// Sets UserId on every returned header to the userId argument.
        /// </summary>
        public static IList<GoogleCalendarHeaderLong> LoadAll(Access access, Guid userId, string emailAddress)
        {
            var queryParams = new Parameters();
            var queryString = Queries.GoogleCalendarHeader.LoadAllIfNotDeletedQuery;

            queryParams.Add(Constants.ColumnUserId, userId);
            queryParams.Add(Constants.ColumnEmailAddress, emailAddress);

            IList<GoogleCalendarHeaderLong> calendarHeaders = EntityDao.LoadAll<GoogleCalendarHeaderLong>(access, queryString, queryParams, 120);
            // The sort runs in memory after the query returns, so the latest StartDate comes
            // first.
            calendarHeaders = calendarHeaders.OrderByDescending(e => e.StartDate).ToList();

            queryString = Queries.GoogleCalendarExceptionHeader.LoadAllIfNotDeletedQuery;
            var exceptionParams = new Parameters();
            exceptionParams.Add(Constants.ColumnUserId, userId);
            // Exception headers are loaded by user only, not by email address, so exceptions for
            // any of the user's addresses can affect the result.
            IList<GoogleCalendarExceptionHeader> exceptions = EntityDao.LoadAll<GoogleCalendarExceptionHeader>(access, queryString, exceptionParams, 120);
            var exceptionsByRecurrenceId = exceptions.ToLookup(e => e.RecurrenceId);
            // ToDictionary throws if two exception headers share an Id.
            var exceptionsById = exceptions.ToDictionary(e => e.Id);
            foreach (var ch in calendarHeaders)
            {
                ch.UserId = userId;
                GoogleCalendarExceptionHeader exception;
                // A header is adjusted only when its Id is also an exception header's Id. In that
                // case every exception with that RecurrenceId is scanned. Example: header A has
                // LastModified 10:00, and exception A has RecurrenceId R; exceptions with
                // RecurrenceId R were modified at 09:00 and 11:00, so LastModified becomes 11:00.
                // It is never lowered.
                if (exceptionsById.TryGetValue(ch.Id, out exception))
                {
                    foreach (var ex in exceptionsByRecurrenceId[exception.RecurrenceId])
                    {
                        if (ch.LastModified < ex.ModifiedOn) ch.LastModified = ex.ModifiedOn;
                    }
                }
            }

            return calendarHeaders;
        }

        /// <summary>
        /// Chooses the lookup by Id when Id is set, otherwise by GoogleId. When neither is set, it
        /// returns without touching the database. All four parameters are bound in either case, and
        /// every row the query returns is deleted.
        /// </summary>
        public static void Delete(Access access, GoogleCalendarHeaderLong calendarHeader)
        {
            string queryString;
            var queryParams = new Parameters();
            if (calendarHeader.Id != Guid.Empty) queryString = Queries.GoogleCalendarHeader.LoadByIdQuery;
            else if (calendarHeader.GoogleId != null) queryString = Queries.GoogleCalendarHeader.LoadByGoogleIdQuery;
            else return;

            queryParams.Add(Constants.ColumnUserId, calendarHeader.UserId);
            queryParams.Add(Constants.ColumnId, calendarHeader.Id);
            queryParams.Add(Constants.ColumnGoogleId, calendarHeader.GoogleId);
            queryParams.Add(Constants.ColumnEmailAddress, calendarHeader.EmailAddress);

            var ghs = EntityDao<GoogleCalendarHeader>.LoadAll(access, queryString, queryParams, 120);
            foreach (var gh in ghs)
                EntityDao<GoogleCalendarHeader>.Delete(access, gh);
        }

        /// <summary>
        /// Removes every header row for the user and calendar id with one Delete per row; when
        /// nothing matches, nothing happens.
        /// </summary>
        public static void Delete(Access access, Guid userId, Guid calendarId)
        {
            var queryParams = new Parameters();
            queryParams.Add(Constants.ColumnUserId, userId);
            queryParams.Add(Constants.ColumnCalendarId, calendarId);

            var ghs = EntityDao<GoogleCalendarHeader>.LoadAll(access, Queries.GoogleCalendarHeader.LoadByUserIdAndCalendarIdQuery, queryParams, 120);
            foreach (var gh in ghs)
                EntityDao<GoogleCalendarHeader>.Delete(access, gh);
        }

        /// <summary>
        /// Matches the same rows as the userId and calendarId Delete overload, but keeps them and
        /// sets IsDeleted to true on each.
        /// </summary>
        public static void MarkAsDeleted(Access access, Guid userId, Guid calendarId)
        {
            var queryParams = new Parameters();
            queryParams.Add(Constants.ColumnUserId, userId);
            queryParams.Add(Constants.ColumnCalendarId, calendarId);

            var ghs = EntityDao<GoogleCalendarHeader>.LoadAll(access, Queries.GoogleCalendarHeader.LoadByUserIdAndCalendarIdQuery, queryParams, 120);
            foreach (var gh in ghs)
            {
                gh.IsDeleted = true;
                EntityDao<GoogleCalendarHeader>.Update(access, gh);
            }
        }

        /// <summary>
        /// Sets LastSync to Constants.SqlMinimumDateTime on every header for the user and email
        /// address, writing one update per row.
        /// </summary>
        public static void ResetLastSync(Access access, Guid userId, string emailAddress)
        {
            var queryParams = new Parameters();
            var queryString = Queries.GoogleCalendarHeader.LoadByUserIdAndEmailAddressQuery;
            queryParams.Add(Constants.ColumnUserId, userId);
            queryParams.Add(Constants.ColumnEmailAddress, emailAddress);

            var ghs = EntityDao<GoogleCalendarHeader>.LoadAll(access, queryString, queryParams, 120);
            foreach (var gh in ghs)
            {
                gh.LastSync = Constants.SqlMinimumDateTime;
                EntityDao<GoogleCalendarHeader>.Update(access, gh);
            }
        }

        /// <summary>
        /// Returns null when no row matches user, email and id; otherwise it wraps the stored
        /// entity in a new GoogleCalendarHeaderLong.
        /// </summary>
        public static GoogleCalendarHeaderLong Load(Access access, GoogleCalendarHeaderLong calendarHeader)
        {
            var getParams = new Parameters();
            getParams.Add(Constants.ColumnUserId, calendarHeader.UserId);
            getParams.Add(Constants.ColumnEmailAddress, calendarHeader.EmailAddress);
            getParams.Add(Constants.ColumnId, calendarHeader.Id);

            var dbCalendarHeader = EntityDao<GoogleCalendarHeader>.Load(access, Queries.GoogleCalendarHeader.LoadByIdQuery, getParams);
            return dbCalendarHeader == null ? null : new GoogleCalendarHeaderLong(dbCalendarHeader);
        }
    }
}
