using LandeRen.Foundation.Common.Web.Jwt.ComponentAuth;
using System.Collections.Generic;
using System.Configuration;

namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// Reads a property from the registered sources, in the order they were registered, then from
    /// the application's config file appSettings.
    /// </summary>
    public class PropertyLoader : IPropertyLoader
    {
        private readonly List<DictionaryPropertySource> sources = new List<DictionaryPropertySource>();

        public void RegisterPropertySource(DictionaryPropertySource source)
        {
            sources.Add(source);
        }

        public string getProperty(string name)
        {
            foreach (DictionaryPropertySource source in sources)
            {
                if (source[name] != null)
                {
                    return source[name];
                }
            }
            return ConfigurationManager.AppSettings[name];
        }

        public string getProperty(string name, string defaultValue)
        {
            return getProperty(name) ?? defaultValue;
        }

        /// <summary>
        /// The property parsed by TParser, or null when it is unset.
        /// </summary>
        public TValue? GetProperty<TParser, TValue>(string name) where TParser : IPropertyParser<TValue>, new() where TValue : struct
        {
            string value = getProperty(name);
            return value == null ? (TValue?)null : new TParser().Parse(value);
        }
    }

    public interface IPropertyParser<T>
    {
        T Parse(string value);
    }

    public class Int32Parser : IPropertyParser<int>
    {
        public int Parse(string value)
        {
            return int.Parse(value);
        }
    }

    /// <summary>
    /// Properties held in memory; an unset name reads as null.
    /// </summary>
    public class DictionaryPropertySource
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public string this[string name]
        {
            get { return properties.TryGetValue(name, out string value) ? value : null; }
            set { properties[name] = value; }
        }
    }
}
