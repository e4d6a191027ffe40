using LandeRen.Foundation.Web;

namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// Who a request is made for (the tenant) and by (the calling service, which issues and is
    /// the subject of the service token each request carries).
    /// </summary>
    public class RequestContext
    {
        public string TenantId { get; set; }
        public ServiceType CallingService { get; set; }
    }
}
