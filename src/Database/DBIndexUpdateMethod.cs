namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// The state of an entry's search index.
    /// </summary>
    public enum DBIndexUpdateMethod
    {
        Complete,
        ReIndex
    }
}
