using System.Collections.Generic;
using System.Linq;

namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// Runs a query and maps its rows to entities of any type, or to single values.
    /// </summary>
    public static class EntityDao
    {
        public static IList<T> LoadAll<T>(Access access, string sql, Parameters parameters)
        {
            return LoadAll<T>(access, sql, parameters, 30);
        }

        public static IList<T> LoadAll<T>(Access access, string sql, Parameters parameters, int timeout)
        {
            return access.Read(sql, parameters, timeout).Select(EntityMapper.Map<T>).ToList();
        }

        /// <summary>
        /// The first row, or the default where there is none.
        /// </summary>
        public static T Load<T>(Access access, string sql, Parameters parameters, int timeout)
        {
            return LoadAll<T>(access, sql, parameters, timeout).FirstOrDefault();
        }
    }
}
