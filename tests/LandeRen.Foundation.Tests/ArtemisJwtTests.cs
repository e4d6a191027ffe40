/*
 * Drives ArtemisJwtUtility end to end with a real certificate. GenerateToken builds a token from a
 * thumbprint, the tests check its RSA signature and claims by hand, and then the token goes back
 * through ParseToken with the Bearer scheme. The encrypted case swaps the utility's static cac for
 * one with encryption on and restores it afterwards, so other tests keep the default
 * configuration. The remaining tests expect argument, certificate and authentication exceptions
 * for empty inputs, an unknown thumbprint and a header without a scheme.
 */
using LandeRen.Foundation.Artemis.DTO;
using LandeRen.Foundation.Artemis.Jwt;
using LandeRen.Foundation.Common;
using LandeRen.Foundation.Common.Exception;
using LandeRen.Foundation.Common.UserMgnt.Exception;
using LandeRen.Foundation.Common.Web.Jwt.ComponentAuth;
using LandeRen.Foundation.Crypto;
using Newtonsoft.Json.Linq;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace LandeRen.Foundation.Tests
{
    /// <summary>
    /// Runs with the certificate that tests/make-test-cert.sh puts into Mono's LocalMachine My store.
    /// </summary>
    public class ArtemisJwtTests
    {
        private const string AuthKey = "app-key-1";
        private const string Serial = "SN-42";
        private const string ComponentName = "test-component";
        /// <summary>
        /// Shaped like a thumbprint but expected to match no certificate in the store, so
        /// GenerateToken throws CertificateException.
        /// </summary>
        private const string UnknownThumbprint = "0123456789ABCDEF0123456789ABCDEF01234567";
        private static readonly string ThumbprintFile = Path.Combine(Path.GetTempPath(), "landeren-test-cert.thumbprint");
        private static readonly string MakeCert = "no test certificate: run `bash tests/make-test-cert.sh " + ThumbprintFile + "` first";

        private static X509Certificate2 TestCertificate()
        {
            Assert.True(File.Exists(ThumbprintFile), MakeCert);
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // The search passes validOnly false, so a self-signed test certificate that does
                // not chain to a trusted root is still found. Trim drops surrounding whitespace,
                // such as a trailing newline in the file.
                X509Certificate2 cert = store.Certificates.Find(X509FindType.FindByThumbprint, File.ReadAllText(ThumbprintFile).Trim(), false).Cast<X509Certificate2>().FirstOrDefault();
                Assert.True(cert != null, MakeCert);
                return cert;
            }
            finally
            {
                store.Close();
            }
        }

        private static byte[] FromBase64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            // Base64url drops padding, so it is added back here: a 6-character text gets (4 - 6 %
            // 4) % 4 = 2 '=' characters, and a length already divisible by 4 gets none.
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }

        private static JObject JsonPart(string part)
        {
            return JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(part)));
        }

        private static string Generate(X509Certificate2 cert)
        {
            // cert.Thumbprint is upper-case hex; passing it lower-cased makes these tests rely on
            // GenerateToken finding the certificate regardless of case.
            return ArtemisJwtUtility.GenerateToken(cert.Thumbprint.ToLowerInvariant(), AuthKey, Serial, 7, ComponentName);
        }

        private static void AssertIssuedNow(long iat)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // iat is in whole seconds and must fall within the minute before now, which leaves
            // room for a slow run but rejects a time in the future.
            Assert.InRange(iat, now - 60, now);
        }

        private static void AssertJwk(X509Certificate2 cert, ArtemisJwk jwk)
        {
            RSAParameters key = cert.GetRSAPublicKey().ExportParameters(false);
            Assert.Equal("RSA", jwk.kty);
            // The key ID is "TLS:" plus the upper-cased auth key, here "TLS:APP-KEY-1". n and e
            // must equal the exported modulus and exponent bytes, and x5c[0] must be the standard
            // Base64 of the DER certificate.
            Assert.Equal("TLS:" + AuthKey.ToUpperInvariant(), jwk.kid);
            Assert.Equal(key.Modulus, FromBase64Url(jwk.n));
            Assert.Equal(key.Exponent, FromBase64Url(jwk.e));
            Assert.Equal(Convert.ToBase64String(cert.RawData), jwk.x5c[0]);
        }

        private static void AssertParsesBack(X509Certificate2 cert, string token)
        {
            ArtemisJwtDTO parsed = ArtemisJwtUtility.ParseToken("Bearer " + token);
            Assert.Equal(AuthKey, parsed.Subject);
            Assert.Equal(ComponentName, parsed.Name);
            Assert.Equal(Serial, parsed.SerialNumber);
            Assert.Equal(7UL, parsed.Counter);
            AssertIssuedNow(parsed.iat);
            AssertJwk(cert, parsed.Confirmation.jwk);
        }

        [Fact]
        public void TokenIsSignedWithTheCertificateAndParsesBack()
        {
            X509Certificate2 cert = TestCertificate();
            string token = Generate(cert);
            string[] parts = token.Split('.');
            Assert.Equal(3, parts.Length);
            // Verifies RS256: a SHA-256 hash over the ASCII of header.payload, with RSA PKCS#1
            // v1.5 padding and the certificate's public key.
            Assert.True(cert.GetRSAPublicKey().VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

            JObject payload = JsonPart(parts[1]);
            Assert.Equal(AuthKey, (string)payload["sub"]);
            Assert.Equal(ComponentName, (string)payload["name"]);
            Assert.Equal(Serial, (string)payload["serial_number"]);
            // Compared as text, so the check holds whether counter is written as a JSON number or
            // a string.
            Assert.Equal("7", payload["counter"].ToString());
            AssertIssuedNow((long)payload["iat"]);
            AssertJwk(cert, payload["cnf"]["jwk"].ToObject<ArtemisJwk>());

            AssertParsesBack(cert, token);
        }

        [Fact]
        public void EncryptedTokenIsNoJwtButParsesBack()
        {
            X509Certificate2 cert = TestCertificate();
            CryptoManagerPBE cryptoManager = new CryptoManagerPBE();
            cryptoManager.init();
            PropertyLoader loader = SettingsTests.DeploymentLoader("deployment-1", new DictionaryPropertySource { [ComponentAuthConfiguration.ENCRYPT] = "True" });
            ComponentAuthConfiguration old = ArtemisJwtUtility.cac;
            ArtemisJwtUtility.cac = new ComponentAuthConfiguration(loader, cryptoManager);
            try
            {
                string token = Generate(cert);
                // An encrypted token is not a compact JWT, yet ParseToken reads it back below.
                Assert.False(new JwtSecurityTokenHandler().CanReadToken(token));
                AssertParsesBack(cert, token);
            }
            finally
            {
                ArtemisJwtUtility.cac = old;
                // Removes the data directory the loader points at, together with its contents.
                Directory.Delete(loader.getProperty(CONST.PropertyName.DATA_PATH), true);
            }
        }

        [Theory]
        [InlineData("", AuthKey, ComponentName)]
        [InlineData(UnknownThumbprint, "", ComponentName)]
        [InlineData(UnknownThumbprint, AuthKey, "")]
        public void EmptyThumbprintAuthKeyOrComponentNameWithoutPropertyIsRejected(string thumbprint, string authKey, string componentName)
        {
            Assert.Throws<ArgumentException>(() => ArtemisJwtUtility.GenerateToken(thumbprint, authKey, Serial, 7, componentName));
        }

        [Fact]
        public void UnknownCertificateOrMissingBearerSchemeIsRejected()
        {
            Assert.Throws<CertificateException>(() => ArtemisJwtUtility.GenerateToken(UnknownThumbprint, AuthKey, Serial, 7, ComponentName));
            Assert.Throws<InsufficientAuthenticationException>(() => ArtemisJwtUtility.ParseToken("token-without-scheme"));
        }
    }
}
