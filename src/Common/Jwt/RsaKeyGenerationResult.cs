/*
 * Plain holder of two settable strings, with no logic or checks.
 */
namespace LandeRen.Foundation.Common.Jwt
{
    public class RsaKeyGenerationResult
    {
        public string PublicAndPrivateKey { get; set; }
        public string PublicKeyOnly { get; set; }
    }
}
