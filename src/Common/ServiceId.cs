namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// The ID of one running service.
    /// </summary>
    public class ServiceId
    {
        public string Id { get; }

        public ServiceId(string id)
        {
            Id = id;
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
