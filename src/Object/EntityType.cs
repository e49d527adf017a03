namespace PELDEBEX.ServerCluster.Object
{
    /// <summary>
    /// Kinds of entity an item can be related to.
    /// </summary>
    public enum EntityType
    {
        Opportunity,
        Note,
        Task,
        Phone,
        Dashboard,
        Case,
        Company,
        Contact
    }
}
