/*
 * JWK-style RSA public key: type, key id, base64 exponent and modulus, algorithm, and a base64 DER
 * certificate chain.
 */
using System;

namespace LandeRen.Foundation.Artemis.DTO
{
    [Serializable]
    public sealed class ArtemisJwk
    {
        public string kty { get; set; }
        public string kid { get; set; }
        public string e { get; set; }
        public string[] x5c { get; set; }
        public string alg { get; set; }
        public string n { get; set; }
    }
}
