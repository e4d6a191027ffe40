using System.IO;

namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// A folder under the data path that the property landeren.data.path names (default: the
    /// working folder). ROOT_INSTANCE is the data path itself.
    /// </summary>
    public class DataPath
    {
        public static readonly DataPath ROOT_INSTANCE = new DataPath("");

        private readonly string relativePath;

        public DataPath(string relativePath)
        {
            this.relativePath = relativePath;
        }

        public string GetPath(PropertyLoader propertyLoader)
        {
            return Path.Combine(propertyLoader.getProperty(CONST.PropertyName.DATA_PATH, "."), relativePath);
        }
    }
}
