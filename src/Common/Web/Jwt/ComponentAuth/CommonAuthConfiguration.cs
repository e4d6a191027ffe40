using System.IO;

namespace LandeRen.Foundation.Common.Web.Jwt.ComponentAuth
{
    public static class CommonAuthConfiguration
    {
        public const string DEPLOYMENT_ID = "landeren.deployment.id";
        public const string DEPLOYMENT_ID_FILE = "deployment.id";

        /// <summary>
        /// A source holding this deployment's ID (DEPLOYMENT_ID), read from the file DEPLOYMENT_ID_FILE
        /// in dataPath. Without the file the source is empty.
        /// </summary>
        public static DictionaryPropertySource BuildDeploymentIDPropertySource(PropertyLoader propertyLoader, DataPath dataPath)
        {
            DictionaryPropertySource source = new DictionaryPropertySource();
            string file = Path.Combine(dataPath.GetPath(propertyLoader), DEPLOYMENT_ID_FILE);
            if (File.Exists(file))
            {
                source[DEPLOYMENT_ID] = File.ReadAllText(file).Trim();
            }
            return source;
        }
    }
}
