/*
 * Access.CreateCommand passes each command parameter through ToDatabase. EntityMapper calls
 * FromDatabase on each non-null column, or on the first column when the target is a single value.
 * IsColumnType decides which properties EntityMapper fills and when a target maps as one value.
 */
using System;

namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// Converts values between properties and columns: enums are stored by name, flags as 0/1
    /// integers, times without a time zone, and a NULL leaves the property at its default.
    /// </summary>
    internal static class Column
    {
        internal static bool IsColumnType(Type type)
        {
            // Nullable types are unwrapped, so Guid? and int? properties count as columns too.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime);
        }

        internal static object ToDatabase(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case Enum name:
                    return name.ToString();
                case bool flag:
                    return flag ? 1 : 0;
                case DateTime time:
                    // Only the kind is dropped, and the clock value stays: 12:00 UTC is stored as
                    // 12:00.
                    return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
                default:
                    return value;
            }
        }

        internal static object FromDatabase(object value, Type type)
        {
            // This check runs before Nullable is unwrapped, so int gives 0 while int? gives null.
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return Enum.Parse(type, (string)value);
            // Any nonzero value reads as true; 2 gives true.
            if (type == typeof(bool))
                return Convert.ToInt32(value) != 0;
            // This converts, for example, a 64-bit column into an int property; a value out of
            // range throws OverflowException.
            if (type.IsPrimitive)
                return Convert.ChangeType(value, type);
            return value;
        }
    }
}
