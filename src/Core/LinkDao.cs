using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Core
{
    /// <summary>
    /// Keeps link rows in the table named like T, on the access that the current call opened last,
    /// so that they commit and roll back with that access's transaction.
    /// </summary>
    public class LinkDao<T> : ILinkDao<T>
    {
        private static readonly string LoadAllQuery = "SELECT * FROM " + typeof(T).Name;

        public void Save(T link)
        {
            EntityDao<T>.Insert(Access.Current, link);
        }

        public IQueryable<T> GetQuery()
        {
            return LoadAll().AsQueryable();
        }

        public void Delete(Guid id)
        {
            EntityDao<T>.Delete(Access.Current, id);
        }

        private static IEnumerable<T> LoadAll()
        {
            foreach (var link in EntityDao<T>.LoadAll(Access.Current, LoadAllQuery, new Parameters()))
                yield return link;
        }
    }
}
