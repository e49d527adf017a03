namespace PELDEBEX.ServerCluster.Object
{
    /// <summary>
    /// How deep a read follows an entity's relations; level one takes a company's contacts too.
    /// </summary>
    public enum EntityLevel
    {
        One
    }
}
