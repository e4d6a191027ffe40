using System.Collections.Generic;

namespace LandeRen.Foundation.Common.Web
{
    /// <summary>
    /// Base of the service types; every instance made joins knownTypes.
    /// </summary>
    public class AllServiceTypes
    {
        protected internal static readonly List<AllServiceTypes> knownTypes = new List<AllServiceTypes>();

        public string AppName { get; }

        protected AllServiceTypes(string appName)
        {
            AppName = appName;
            knownTypes.Add(this);
        }
    }
}
