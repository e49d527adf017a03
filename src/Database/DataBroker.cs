using System.Collections.Generic;
using System.Linq;

namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// Reads the first column of the last Query run on an access.
    /// </summary>
    public static class DataBroker
    {
        public static IList<T> LoadList<T>(Access access)
        {
            return access.LastResult.Select(EntityMapper.Map<T>).ToList();
        }

        /// <summary>
        /// The first value, or the default where the query gave no row.
        /// </summary>
        public static T LoadListOne<T>(Access access)
        {
            return LoadList<T>(access).FirstOrDefault();
        }
    }
}
