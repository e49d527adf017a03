namespace PELDEBEX.ServerCluster.Object
{
    /// <summary>
    /// Direction of an ItemNew row.
    /// </summary>
    public enum ItemDirection
    {
        In
    }
}
