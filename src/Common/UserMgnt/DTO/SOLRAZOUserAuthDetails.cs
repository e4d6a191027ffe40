namespace LandeRen.Foundation.Common.UserMgnt.DTO
{
    /// <summary>
    /// The details of an authenticated user that travel in user and service tokens.
    /// </summary>
    public class SOLRAZOUserAuthDetails
    {
        public string tenantId { get; set; }
    }
}
