namespace PELDEBEX.ServerCluster.Object
{
    /// <summary>
    /// Kinds of item that can be related to an entity.
    /// </summary>
    public enum ItemType
    {
        Calendar
    }
}
