/*
 * Checks how PropertyLoader resolves a key: registered sources first, then application settings,
 * then a caller's default, with typed parsing through Int32Parser. DeploymentLoader and
 * Configuration build a deployment-bound ComponentAuthConfiguration from a temp data folder.
 * TokenTests uses them as well. The encryption test shows a token encrypted for one deployment ID
 * cannot be decrypted by another's configuration.
 */
using LandeRen.Foundation.Common;
using LandeRen.Foundation.Common.Web.Jwt.ComponentAuth;
using LandeRen.Foundation.Crypto;
using System.IO;
using System.Security.Cryptography;
using Xunit;

namespace LandeRen.Foundation.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void PropertiesComeFromSourcesThenAppSettings()
        {
            PropertyLoader loader = new PropertyLoader();
            loader.RegisterPropertySource(new DictionaryPropertySource { ["a"] = "from source", ["n"] = "42" });
            Assert.Equal("from source", loader.getProperty("a"));
            // "test.setting" is in no registered source, so its value has to come from the
            // application configuration.
            Assert.Equal("from config", loader.getProperty("test.setting"));
            Assert.Equal("default", loader.getProperty("unset", "default"));
            Assert.Equal(42, loader.GetProperty<Int32Parser, int>("n"));
            // The typed getter returns null, not 0, for a key with no value.
            Assert.Null(loader.GetProperty<Int32Parser, int>("unset"));
        }

        /// <summary>
        /// A loader like the token code's: the given properties, then the deployment ID from a
        /// file in a new data folder.
        /// </summary>
        internal static PropertyLoader DeploymentLoader(string deploymentId, DictionaryPropertySource properties)
        {
            // A random folder name gives every call its own deployment.id, so loaders with
            // different IDs do not overwrite each other.
            string dataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dataPath);
            // The ID is written with a trailing newline, while
            // DeploymentIdIsReadFromItsFileUnderTheDataPath expects "deployment-1" alone.
            File.WriteAllText(Path.Combine(dataPath, "deployment.id"), deploymentId + "\n");
            // The caller's dictionary is changed in place to hold DATA_PATH.
            properties[CONST.PropertyName.DATA_PATH] = dataPath;
            PropertyLoader loader = new PropertyLoader();
            loader.RegisterPropertySource(properties);
            // The properties are registered first, so the loader handed to
            // BuildDeploymentIDPropertySource already holds DATA_PATH.
            loader.RegisterPropertySource(CommonAuthConfiguration.BuildDeploymentIDPropertySource(loader, DataPath.ROOT_INSTANCE));
            return loader;
        }

        [Fact]
        public void DeploymentIdIsReadFromItsFileUnderTheDataPath()
        {
            Assert.Equal("deployment-1", DeploymentLoader("deployment-1", new DictionaryPropertySource()).getProperty(CommonAuthConfiguration.DEPLOYMENT_ID));
        }

        internal static ComponentAuthConfiguration Configuration(string deploymentId, string encrypt)
        {
            CryptoManagerPBE cryptoManager = new CryptoManagerPBE();
            // init is called before the manager is handed to ComponentAuthConfiguration.
            cryptoManager.init();
            DictionaryPropertySource properties = new DictionaryPropertySource { [ComponentAuthConfiguration.ENCRYPT] = encrypt };
            return new ComponentAuthConfiguration(DeploymentLoader(deploymentId, properties), cryptoManager);
        }

        [Fact]
        public void TokensAreEncryptedForThisDeploymentOnlyWhenConfigured()
        {
            ComponentAuthConfiguration configuration = Configuration("deployment-1", "True");
            Assert.True(configuration.EncryptToken);
            byte[] data = { 1, 2, 3 };
            byte[] encrypted = configuration.EncryptFilter.encrypt(data);
            Assert.Equal(data, configuration.DecryptFilter.decrypt(encrypted));
            // ThrowsAny accepts any CryptographicException subtype. The configuration for
            // "deployment-2" must not decrypt data encrypted for "deployment-1".
            Assert.ThrowsAny<CryptographicException>(() => Configuration("deployment-2", "True").DecryptFilter.decrypt(encrypted));
            // A null ENCRYPT value leaves EncryptToken false.
            Assert.False(Configuration("deployment-1", null).EncryptToken);
        }
    }
}
