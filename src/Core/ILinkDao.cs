using System;
using System.Linq;

namespace PELDEBEX.ServerCluster.Core
{
    /// <summary>
    /// Stores the link rows of one kind between an item and an appointment.
    /// </summary>
    public interface ILinkDao<T>
    {
        void Save(T link);

        /// <summary>
        /// Every link row, read only when the query is enumerated.
        /// </summary>
        IQueryable<T> GetQuery();

        void Delete(Guid id);
    }
}
