/*
 * Static data access for one entity type: each call builds SQL against the table named after T and
 * hands the values to Access as parameters. Insert, Update and ColumnValues all take
 * EntityMapper's column list, so column names and @-parameter names line up. Reads go through the
 * non-generic EntityDao, with the fixed timeout unless the caller passes one. A Read of a missing
 * Id gives null, which the service tests rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// Reads and writes one entity type in the table named like its class, keyed by its Id.
    /// </summary>
    public class EntityDao<T>
    {
        /// <summary>
        /// Command timeout passed by every call that takes none of its own.
        /// </summary>
        private const int Timeout = 30;

        /// <summary>
        /// The table is the class name, so EntityDao&lt;ItemRelation&gt; works on table
        /// ItemRelation.
        /// </summary>
        private static readonly string Table = typeof(T).Name;

        /// <summary>
        /// Looked up once per T. If T has no public Id property this stays null and Insert and
        /// Delete(entity) throw, and every cast below expects the Id to be a Guid.
        /// </summary>
        private static readonly PropertyInfo IdProperty = typeof(T).GetProperty("Id");

        public static T Read(Access access, Guid id)
        {
            return Load(access, "SELECT * FROM " + Table + " WHERE Id = @Id", new Parameters { { "@Id", id } });
        }

        /// <summary>
        /// Stores a new row; an entity without an Id is given a new one. Returns the Id.
        /// </summary>
        public static Guid Insert(Access access, T entity)
        {
            // Only an empty Id is replaced, so a caller may set the Id in advance. The new Id is
            // written onto the passed object, which is how callers see it.
            if ((Guid)IdProperty.GetValue(entity) == Guid.Empty)
                IdProperty.SetValue(entity, Guid.NewGuid());

            var columns = EntityMapper.Columns(typeof(T));
            // For columns Id and Name this builds INSERT INTO T (Id, Name) VALUES (@Id, @Name),
            // using the same names ColumnValues gives its parameters.
            var sql = "INSERT INTO " + Table + " (" + string.Join(", ", columns.Select(c => c.Name)) + ") VALUES ("
                + string.Join(", ", columns.Select(c => "@" + c.Name)) + ")";
            access.ExecuteCommand(sql, ColumnValues(entity), Timeout);
            return (Guid)IdProperty.GetValue(entity);
        }

        public static void Update(Access access, T entity)
        {
            // The @Id in the WHERE clause is filled by ColumnValues, so this needs Id among the
            // mapped columns.
            var sql = "UPDATE " + Table + " SET "
                + string.Join(", ", EntityMapper.Columns(typeof(T)).Select(c => c.Name + " = @" + c.Name))
                + " WHERE Id = @Id";
            access.ExecuteCommand(sql, ColumnValues(entity), Timeout);
        }

        public static void Delete(Access access, T entity)
        {
            Delete(access, (Guid)IdProperty.GetValue(entity));
        }

        public static void Delete(Access access, Guid id)
        {
            access.ExecuteCommand("DELETE FROM " + Table + " WHERE Id = @Id", new Parameters { { "@Id", id } }, Timeout);
        }

        public static T Load(Access access, string sql, Parameters parameters)
        {
            return EntityDao.Load<T>(access, sql, parameters, Timeout);
        }

        public static IList<T> LoadAll(Access access, string sql, Parameters parameters)
        {
            return EntityDao.LoadAll<T>(access, sql, parameters, Timeout);
        }

        public static IList<T> LoadAll(Access access, string sql, Parameters parameters, int timeout)
        {
            return EntityDao.LoadAll<T>(access, sql, parameters, timeout);
        }

        /// <summary>
        /// At most top rows, in the query's order.
        /// </summary>
        public static IList<T> LoadAll(Access access, int top, string sql, Parameters parameters, int timeout)
        {
            // Every row is loaded first and only then cut to the first top, so with 12 matching
            // rows and top 5 the query still reads all 12.
            return EntityDao.LoadAll<T>(access, sql, parameters, timeout).Take(top).ToList();
        }

        /// <summary>
        /// One parameter per mapped column, named with a leading @, in the mapper's column order.
        /// </summary>
        private static Parameters ColumnValues(T entity)
        {
            var parameters = new Parameters();
            foreach (var column in EntityMapper.Columns(typeof(T)))
                parameters.Add("@" + column.Name, column.GetValue(entity));
            return parameters;
        }
    }
}
