namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// A tenant's ID; GLOBAL is the tenant of services shared by all tenants.
    /// </summary>
    public class TenantId
    {
        public static readonly TenantId GLOBAL = new TenantId("GLOBAL");

        public string Id { get; }

        public TenantId(string id)
        {
            Id = id;
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
