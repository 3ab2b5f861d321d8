namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Whether a service is the source or the destination of a migration.
    /// </summary>
    public enum BrametraMigrationEndpointKind
    {
        Source,
        Destination
    }
}
