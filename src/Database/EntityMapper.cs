using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// Maps rows to entities by column name regardless of case, or to one value from the first
    /// column where the type is a single value such as Guid.
    /// </summary>
    internal static class EntityMapper
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> _columns = new ConcurrentDictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// The public properties of an entity that are stored in its table's columns.
        /// </summary>
        internal static PropertyInfo[] Columns(Type type)
        {
            return _columns.GetOrAdd(type, t => t.GetProperties()
                .Where(p => p.CanRead && p.CanWrite && Column.IsColumnType(p.PropertyType))
                .ToArray());
        }

        internal static T Map<T>(OrderedDictionary<string, object> row)
        {
            if (Column.IsColumnType(typeof(T)))
                return (T)Column.FromDatabase(row.GetAt(0).Value, typeof(T));

            // The constructor's own exception, such as a refused privilege, reaches the caller as is.
            var entity = (T)typeof(T).GetConstructor(Type.EmptyTypes)
                .Invoke(BindingFlags.DoNotWrapExceptions, null, null, null);
            foreach (var property in Columns(typeof(T)))
            {
                if (row.TryGetValue(property.Name, out var value) && value != null)
                    property.SetValue(entity, Column.FromDatabase(value, property.PropertyType));
            }
            return entity;
        }
    }
}
