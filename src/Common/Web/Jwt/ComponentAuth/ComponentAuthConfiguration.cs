/*
 * Holds the switch for service-token encryption and a single PBEFilter that is used both to
 * encrypt and to decrypt. The filter's password is the deployment ID property, read again on every
 * call, so it follows whatever sources the PropertyLoader holds at that moment.
 */
using LandeRen.Foundation.Crypto;

namespace LandeRen.Foundation.Common.Web.Jwt.ComponentAuth
{
    /// <summary>
    /// Whether service tokens are encrypted (landeren.security.jwt.component.encrypt), and the
    /// filters that encrypt and decrypt them with this deployment's ID as the password.
    /// </summary>
    public class ComponentAuthConfiguration
    {
        public const string ENCRYPT = "landeren.security.jwt.component.encrypt";

        private readonly PropertyLoader propertyLoader;

        public ComponentAuthConfiguration(PropertyLoader propertyLoader, CryptoManagerPBE cryptoManager)
        {
            this.propertyLoader = propertyLoader;
            // One instance fills both roles because decryption needs the same manager and password
            // as encryption.
            EncryptFilter = DecryptFilter = new PBEFilter(cryptoManager, propertyLoader);
        }

        public bool EncryptToken
        {
            // This is read on every access. An unset or unparsable value gives false, and
            // bool.TryParse accepts "true" in any letter case.
            get { return bool.TryParse(propertyLoader.getProperty(ENCRYPT), out bool encrypt) && encrypt; }
        }

        public PBEFilter EncryptFilter { get; }

        public PBEFilter DecryptFilter { get; }
    }

    public class PBEFilter
    {
        private readonly CryptoManagerPBE cryptoManager;
        private readonly PropertyLoader propertyLoader;

        public PBEFilter(CryptoManagerPBE cryptoManager, PropertyLoader propertyLoader)
        {
            this.cryptoManager = cryptoManager;
            this.propertyLoader = propertyLoader;
        }

        public byte[] encrypt(byte[] data)
        {
            return cryptoManager.encrypt(propertyLoader.getProperty(CommonAuthConfiguration.DEPLOYMENT_ID), data);
        }

        public byte[] decrypt(byte[] data)
        {
            return cryptoManager.decrypt(propertyLoader.getProperty(CommonAuthConfiguration.DEPLOYMENT_ID), data);
        }
    }
}
