/*
 * Issues and reads signed bearer tokens that carry the signer's RSA public key and certificate
 * chain in a cnf claim. GenerateToken takes its inputs from arguments or configured properties. It
 * signs with a certificate from the local machine store that has a private key, and can encrypt
 * the compact token with the shared cac filter. ParseToken strips the Bearer prefix, reverses that
 * encryption when enabled, decodes the claims and maps them into an ArtemisJwtDTO. Both methods
 * read cac at call time, so EncryptToken must be set the same way on both sides for a token to
 * round-trip.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LandeRen.Foundation.Artemis.DTO;
using LandeRen.Foundation.Common;
using LandeRen.Foundation.Common.Exception;
using LandeRen.Foundation.Common.UserMgnt.Exception;
using LandeRen.Foundation.Common.WhiteboxAES;
using LandeRen.Foundation.Common.Web.Jwt;
using LandeRen.Foundation.Common.Web.Jwt.ComponentAuth;
using LandeRen.Foundation.Crypto;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;



namespace LandeRen.Foundation.Artemis.Jwt
{
    public static class ArtemisJwtUtility
    {
        private static readonly KeyResolver resolver;
        /// <summary>
        /// Fallback lifetime when jwt.token.expiry.timeOut is not set: 60000 ms, so tokens expire
        /// 60 s after issue.
        /// </summary>
        private const long TOKEN_EXPIRE_PERIOD = 60000; // ms
        /// <summary>
        /// Claim name under which GenerateToken stores the confirmation JWK and under which
        /// ParseToken looks it up.
        /// </summary>
        private const string ARTEMIS_JWT_CONFIRMATION = "cnf";
        private const string ARTEMIS_JWT_KEY_TYPE = "RSA";
        private const string ARTEMIS_JWT_KEY_ALGORITHM = "RS256";
        /// <summary>
        /// Prefix, including its trailing space, that ParseToken requires; its length of 7 marks
        /// where the token text starts.
        /// </summary>
        private const string HTTP_BEARER_AUTHENTICATION_SCHEME = "Bearer ";

        /// <summary>
        /// Common Auth Configuration to hold the encryption properties
        /// </summary>
        public static ComponentAuthConfiguration cac
        {
            get;
            set;
        }
        /// <summary>
        /// Runs once before the first member access; a failure here surfaces as a
        /// TypeInitializationException on every later use. The PBE crypto manager is initialised
        /// before ComponentAuthConfiguration receives it, and cac then supplies EncryptToken and
        /// the encrypt and decrypt filters.
        /// </summary>
        static ArtemisJwtUtility()
        {
            resolver = KeyResolverFactory.GetInstance("LandeRen");
            PropertyLoader propertyLoader = new PropertyLoader();
            propertyLoader.RegisterPropertySource(CommonAuthConfiguration.BuildDeploymentIDPropertySource(propertyLoader, DataPath.ROOT_INSTANCE));
            CryptoManagerPBE passwordBasedCryptoMgr = new CryptoManagerPBE();
            passwordBasedCryptoMgr.init();
            cac = new ComponentAuthConfiguration(propertyLoader, passwordBasedCryptoMgr);
        }
        /// <summary>
        /// Returns a compact RS256-signed token, or the base64 of its encrypted bytes when
        /// cac.EncryptToken is set. Null or empty string arguments and a null counter fall back to
        /// configured properties. Thumbprint, auth key and component name must end up non-empty.
        /// </summary>
        public static string GenerateToken(string certificateThumbprint, string applicationAuthorizationKey, string serialNumber, ulong? counter, string componentName)
        {
            string jwtToken = null;
            X509Store certStore = null;
            X509Certificate2 cert = null;

            Dictionary<string, string> attributes = GetRequestAttributes(certificateThumbprint, applicationAuthorizationKey, componentName, serialNumber, counter);
            // Runs before the try block, so its ArgumentException reaches the caller unwrapped,
            // unlike the failures below.
            ValidateAttributes(attributes);

            try
            {
                certStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                certStore.Open(OpenFlags.ReadOnly);
                // X509Certificate2.Thumbprint is uppercase hex and string.Equals is ordinal, so
                // the configured value is upper-cased first; for example "ab12..." matches
                // "AB12...".
                cert = certStore.Certificates.Cast<X509Certificate2>().Where(candidate => candidate.Thumbprint.Equals(attributes[JWTConstants.CERTIFICATE_THUMBPRINT].ToUpperInvariant())).FirstOrDefault();
                if (cert == null)
                {
                    // Thrown inside the try, so the catch below wraps it in a second
                    // CertificateException with the same message.
                    throw new CertificateException(string.Format("Certificate with thumbprint {0} not found.", attributes[JWTConstants.CERTIFICATE_THUMBPRINT]));
                }
                if (cert.HasPrivateKey)
                {
                    // Only the public exponent and modulus are exported here; the private key is
                    // used later through X509SecurityKey.
                    using (RSACryptoServiceProvider publicKey = (RSACryptoServiceProvider)cert.PublicKey.Key)
                    {
                        RSAParameters parameters = publicKey.ExportParameters(false);
                        X509Chain xc = new X509Chain();
                        List<string> x5c = new List<string>();
                        // The elements Build assembles are exported in chain order, leaf first,
                        // each as base64 of its DER bytes; the return value of Build is not
                        // consulted.
                        xc.Build(cert);
                        foreach (X509ChainElement element in xc.ChainElements)
                        {
                            var x509der = element.Certificate.Export(X509ContentType.Cert);
                            x5c.Add(Convert.ToBase64String(x509der, 0, x509der.Length));
                        }

                        // kid is "TLS:" plus the upper-cased auth key, so key "app01" gives
                        // "TLS:APP01"; e and n are standard base64 of the exponent and modulus
                        // bytes.
                        ArtemisConfirmation confirmation = new ArtemisConfirmation
                        {
                            jwk = new ArtemisJwk
                            {
                                kty = ARTEMIS_JWT_KEY_TYPE,
                                e = Convert.ToBase64String(parameters.Exponent, 0, parameters.Exponent.Length),
                                kid = string.Format("TLS:{0}", attributes[JWTConstants.APPLICATION_AUTH_KEY].ToUpperInvariant()),
                                x5c = x5c.ToArray(),
                                alg = ARTEMIS_JWT_KEY_ALGORITHM,
                                n = Convert.ToBase64String(parameters.Modulus, 0, parameters.Modulus.Length)
                            }
                        };

                        // The value is read as milliseconds. A setting of 30000 gives exp = nbf +
                        // 30 s; with no setting, exp = nbf + 60 s via TOKEN_EXPIRE_PERIOD.
                        int? tokenExpiryTimeOut = new PropertyLoader().GetProperty<Int32Parser, int>(JWTConstants.JWT_TOKEN_EXPIRY_TIME_OUT);

                        DateTime validFrom = DateTime.UtcNow;
                        // The auth key becomes the issuer here and the sub claim below; there is
                        // no audience, and nbf is the issue moment.
                        JwtPayload payload = new JwtPayload(attributes[JWTConstants.APPLICATION_AUTH_KEY], null, new List<Claim>(), validFrom, validFrom.AddMilliseconds(tokenExpiryTimeOut ?? TOKEN_EXPIRE_PERIOD));
                        payload.Add("sub", attributes[JWTConstants.APPLICATION_AUTH_KEY]);
                        payload.Add("name", attributes[JWTConstants.COMPONENT_NAME]);
                        // A missing serial number or counter is written as an empty string.
                        // ParseToken reads these back as "" and 0 respectively; a counter of 5
                        // travels as the string "5".
                        payload.Add("serial_number", attributes[JWTConstants.COMP_SERIAL_NUMBER] ?? string.Empty);
                        payload.Add("counter", attributes[JWTConstants.COMP_REQ_COUNTER] ?? string.Empty);
                        // The object is serialised into a JSON object claim, which ParseToken
                        // deserialises back into ArtemisConfirmation.
                        payload.Add(ARTEMIS_JWT_CONFIRMATION, confirmation);
                        // iat is derived from the same validFrom instant as nbf.
                        payload.Add("iat", validFrom.GetTimeInSeconds());

                        JwtSecurityToken token = new JwtSecurityToken(
                            new JwtHeader(
                                new SigningCredentials(
                                    new X509SecurityKey(cert),
                                    "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256",
                                    "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256")), payload);

                        jwtToken = new JwtSecurityTokenHandler().WriteToken(token);

                        // The compact token's UTF-8 bytes go through the cac encrypt filter and
                        // are then base64-encoded; ParseToken reverses these steps only when its
                        // cac also has EncryptToken set.
                        if(cac.EncryptToken)
                        {
                            jwtToken = Convert.ToBase64String(cac.EncryptFilter.encrypt(Encoding.UTF8.GetBytes(jwtToken)));
                        }
                    }
                }
                else
                {
                    throw new ArgumentException("Private key is required to generate a token.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("Error while generating the JSON web token :: " + ex.Message);
                throw new CertificateException(ex.Message, ex);
            }
            finally
            {
                // Runs on success and on failure: closes the store and resets the certificate once
                // the token string has been built.
                if (certStore != null)
                {
                    certStore.Close();
                }
                if (cert != null)
                {
                    cert.Reset();
                }
            }
            return jwtToken;
        }

        /// <summary>
        /// Expects "Bearer &lt;token&gt;" and returns the decoded claims. A missing, empty or
        /// unparsable cnf becomes BadCredentialsException. A missing prefix throws
        /// InsufficientAuthenticationException and a decrypt failure throws
        /// SecurityTokenValidationException; neither of these is translated.
        /// </summary>
        public static ArtemisJwtDTO ParseToken(string inputArtemisJwt)
        {
            ArtemisJwtDTO artemisJwt = null;
            string inputRsaJwt = null;
            string inputJwt = null;
            try
            {
                if (inputArtemisJwt.IndexOf(HTTP_BEARER_AUTHENTICATION_SCHEME) == -1)
                {
                    throw new InsufficientAuthenticationException("Authorization schema not found");
                }
                // The token is everything after the first seven characters, trimmed: "Bearer
                // abc.def.ghi " gives "abc.def.ghi".
                inputRsaJwt = inputArtemisJwt.Substring(HTTP_BEARER_AUTHENTICATION_SCHEME.Length).Trim();

                if(cac.EncryptToken)
                {
                    try
                    {
                        // Reverses GenerateToken's encryption: base64 decode, decrypt, then UTF-8;
                        // a plain token fails here and is reported as a validation error.
                        var inputDecryptedJwt = cac.DecryptFilter.decrypt(Convert.FromBase64String(inputRsaJwt));
                        inputJwt = Encoding.UTF8.GetString(inputDecryptedJwt);
                    }
                    catch(Exception e)
                    {
                        throw new System.IdentityModel.Tokens.SecurityTokenValidationException("Unable to decrypt the JWT Token. Possibly the token was not encrypted", e);
                    }
                }
                else
                {
                    inputJwt = inputRsaJwt;
                }

                // ReadToken decodes the compact form without checking the signature or the nbf/exp
                // window; ValidFrom and ValidTo are only copied into the result.
                JwtSecurityToken token = (JwtSecurityToken)new JwtSecurityTokenHandler().ReadToken(inputJwt);
                // Claims are keyed by type. A token with two claims of the same type makes
                // ToDictionary throw ArgumentException, which the JsonException catch does not
                // convert.
                Dictionary<string, Claim> claims = (token != null) ? token.Claims.ToDictionary(c => c.Type) : null;
                Claim artemisClaim = claims.ContainsKey(ARTEMIS_JWT_CONFIRMATION) ? claims[ARTEMIS_JWT_CONFIRMATION] : null;
                long iat = 0;
                ulong counter = 0;
                // A missing or empty cnf claim is routed through the JsonException catch, so it
                // yields the same BadCredentialsException as unparsable JSON.
                if (artemisClaim == null || string.IsNullOrEmpty(artemisClaim.Value))
                {
                    throw new Newtonsoft.Json.JsonException();
                }
                ArtemisConfirmation cnf = JsonConvert.DeserializeObject<ArtemisConfirmation>(artemisClaim.Value);
                if (cnf == null)
                {
                    throw new Newtonsoft.Json.JsonException();
                }

                // TryParse sets its out value to 0 on failure, so an empty or unparsable iat or
                // counter reads as 0 without throwing: counter "" gives 0, and "42" gives 42.
                if (claims.ContainsKey("iat") && claims["iat"] != null)
                    long.TryParse(claims["iat"].Value, out iat);

                if (claims.ContainsKey("counter") && claims["counter"] != null)
                    ulong.TryParse(claims["counter"].Value, out counter);

                artemisJwt = new ArtemisJwtDTO
                {
                    Subject = token.Subject,
                    Issuer = token.Issuer,
                    Name = !claims.ContainsKey("name") ? null : claims["name"].Value,
                    SerialNumber = !claims.ContainsKey("serial_number") ? null : claims["serial_number"].Value,
                    iat = iat,
                    ValidFrom = token.ValidFrom,
                    ValidTo = token.ValidTo,
                    Counter = counter,
                    Confirmation = cnf
                };
            }
            catch (JsonException)
            {
                throw new BadCredentialsException("Authorization token invalid");
            }
            return artemisJwt;
        }

        
        
        /// <summary>
        /// Each entry prefers the argument and falls back to the property of the same key when the
        /// argument is null or empty. The counter falls back only when it has no value, and is
        /// otherwise stored as its decimal string.
        /// </summary>
        private static Dictionary<string, string> GetRequestAttributes(string certificateThumbprint, string applicationAuthorizationKey, string componentName, string serialNumber, ulong? counter)
        {
            PropertyLoader clientPropertyLoader = new PropertyLoader();
            return new Dictionary<string, string>
            {
                { JWTConstants.CERTIFICATE_THUMBPRINT, string.IsNullOrEmpty(certificateThumbprint) ? clientPropertyLoader.getProperty(JWTConstants.CERTIFICATE_THUMBPRINT): certificateThumbprint},
                { JWTConstants.APPLICATION_AUTH_KEY, string.IsNullOrEmpty(applicationAuthorizationKey) ? clientPropertyLoader.getProperty(JWTConstants.APPLICATION_AUTH_KEY): applicationAuthorizationKey},
                { JWTConstants.COMPONENT_NAME, string.IsNullOrEmpty(componentName) ? clientPropertyLoader.getProperty(JWTConstants.COMPONENT_NAME): componentName},
                { JWTConstants.COMP_SERIAL_NUMBER, string.IsNullOrEmpty(serialNumber) ? clientPropertyLoader.getProperty(JWTConstants.COMP_SERIAL_NUMBER): serialNumber},
                { JWTConstants.COMP_REQ_COUNTER, counter.HasValue ? counter.Value.ToString() : clientPropertyLoader.getProperty(JWTConstants.COMP_REQ_COUNTER)}
            };
        }

        /// <summary>
        /// Only the thumbprint, auth key and component name are mandatory; the serial number and
        /// counter may stay null.
        /// </summary>
        private static void ValidateAttributes(Dictionary<string, string> attributes)
        {
            if (string.IsNullOrEmpty(attributes[JWTConstants.CERTIFICATE_THUMBPRINT]))
            {
                throw new ArgumentException("Certificate thumbprint is required to generate a token.");
            }
            if (string.IsNullOrEmpty(attributes[JWTConstants.APPLICATION_AUTH_KEY]))
            {
                throw new ArgumentException("Authentication keys is required to generate a token.");
            }
            if (string.IsNullOrEmpty(attributes[JWTConstants.COMPONENT_NAME]))
            {
                throw new ArgumentException("Component name is required to generate a token.");
            }
        }
    }
}
