namespace PELDEBEX.ServerCluster.Module
{
    /// <summary>
    /// Keys of the call's context headers.
    /// </summary>
    public static class Modules
    {
        /// <summary>
        /// The acting user's id.
        /// </summary>
        public const string UserId = "UserId";

        /// <summary>
        /// True where the acting user holds the calendar privilege.
        /// </summary>
        public const string Calendar = "Calendar";
    }
}
