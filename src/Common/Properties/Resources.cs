using System.IO;

namespace LandeRen.Foundation.Common.Properties
{
    /// <summary>
    /// The resources embedded in this assembly. cipher: the whitebox AES tables of the master key,
    /// TLV-encoded (see the README on how the file was made).
    /// </summary>
    internal static class Resources
    {
        internal static byte[] cipher
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("LandeRen.Foundation.Common.Properties.cipher"))
                using (MemoryStream bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
