using System.IO;

namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// The data path that the property landeren.data.path names (default: the working folder).
    /// </summary>
    public class DataPath
    {
        public static readonly DataPath ROOT_INSTANCE = new DataPath();

        private DataPath()
        {
        }

        public string GetPath(PropertyLoader propertyLoader)
        {
            return propertyLoader.getProperty(CONST.PropertyName.DATA_PATH, ".");
        }
    }
}
