namespace PELDEBEX.ServerCluster.Common
{
    public static class Constants
    {
        /// <summary>
        /// The database name that Access.NewAccess looks up in connections.json.
        /// </summary>
        public const string Database = "PELDEBEX";

        public const string ToMessageServerMsmqName = @".\private$\ToMessageServer";
    }
}
