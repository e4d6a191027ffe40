/*
 * Checks the whitebox AES code against the test vectors named in the test names. CipherAES must
 * give the same block from a raw SecretKeySpec as from tables made by AESGenerator and wrapped in
 * KeyTLV. CMAC_AES must give the same tag in one call, on reuse and in two parts. TLV parsing must
 * finish on trailing filler. KeyResolver must derive a fixed 16-byte key from a token's jti and
 * exp, and refuse tokens missing either claim.
 */
using LandeRen.Foundation.Common.WhiteboxAES;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Xunit;

namespace LandeRen.Foundation.Tests
{
    public class WhiteboxAESTests
    {
        private static byte[] Hex(string hex)
        {
            // Takes two hex digits per byte and drops an odd trailing digit. For example, "0a1"
            // gives the single byte 0x0a.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        [Fact]
        public void CipherEncryptsFips197ExampleFromRawKeyAndFromTlvTables()
        {
            byte[] key = Hex("000102030405060708090a0b0c0d0e0f");
            byte[] expected = Hex("69c4e0d86a7b0430d8cdb78070b4c55a");
            // Both key forms must encrypt the block to the same expected output.
            foreach (Key k in new Key[] { new SecretKeySpec(key), new KeyTLV(AESGenerator.generate(key).getEncoded()) })
            {
                CipherAES cipher = new CipherAES();
                cipher.init(CipherAES.ENCRYPT_MODE, k);
                byte[] output = new byte[16];
                cipher.doFinal(Hex("00112233445566778899aabbccddeeff"), output);
                Assert.Equal(expected, output);
            }
        }

        [Theory]
        [InlineData(0, "bb1d6929e95937287fa37d129b756746")]
        [InlineData(16, "070a16b46b4d4144f79bdd9dd04a287c")]
        [InlineData(40, "dfa66747de9ae63030ca32611497c827")]
        [InlineData(64, "51f0bebf7e3b9d92fc49741779363cfe")]
        public void CmacGivesRfc4493Tags(int length, string tag)
        {
            // Take(length) uses prefixes of 0, 16, 40 and 64 bytes of the same 64-byte message.
            byte[] message = Hex("6bc1bee22e409f96e93d7e117393172aae2d8a571e03ac9c9eb76fac45af8e51" +
                "30c81c46a35ce411e5fbc1191a0a52eff69f2445df4f9b17ad2b417be66c3710").Take(length).ToArray();
            CMAC_AES cmac = new CMAC_AES();
            cmac.init(new SecretKeySpec(Hex("2b3f4c92420bce57e3989dce43c2c7c5")));
            Assert.Equal(Hex(tag), cmac.doFinal(message));
            // Calling doFinal again on the same instance must give the same tag, so doFinal leaves
            // no state behind.
            Assert.Equal(Hex(tag), cmac.doFinal(message));
            // The same message in two parts; with 64 bytes the last part just fills the buffer.
            cmac.update(message.Take(length - 8).ToArray());
            // For 40 bytes the split is 32 then 8. For length 0, Take(-8) and Skip(-8) both yield
            // empty arrays.
            Assert.Equal(Hex(tag), cmac.doFinal(message.Skip(length - 8).ToArray()));
        }

        [Fact]
        public void TlvParsingEndsAtTrailingFiller()
        {
            // A constructed element whose only content byte is 0xFF filler.
            Task<TLV> parse = Task.Run(() => new TLV(new byte[] { 0x30, 0x01, 0xFF }));
            // Wait with a timeout makes a parse that never ends fail the test after 10 seconds
            // instead of hanging the run.
            Assert.True(parse.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(0x30, parse.Result.tag);
        }

        [Fact]
        public void KeyResolverDerivesOneKeyPerToken()
        {
            KeyResolver resolver = KeyResolverFactory.GetInstance("LandeRen");
            List<Claim> claims = new List<Claim> { new Claim("jti", "a"), new Claim("exp", "1800000000") };
            // The key comes from the jti and exp claims.
            byte[] key = resolver.ResolveSigningKey(claims).GetSymmetricKey();
            Assert.Equal(16, key.Length);
            // A separate instance gets the same key from the same claims, so the derivation keeps
            // no per-instance state.
            Assert.Equal(key, KeyResolverFactory.GetInstance("LandeRen").ResolveSigningKey(claims).GetSymmetricKey());
            Assert.NotEqual(key, resolver.ResolveSigningKey(new List<Claim> { new Claim("jti", "b"), claims[1] }).GetSymmetricKey());

            // A claims list without exp, and one without jti, are each refused with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => resolver.ResolveSigningKey(claims.Take(1).ToList()));
            Assert.Throws<ArgumentNullException>(() => resolver.ResolveSigningKey(claims.Skip(1).ToList()));
            JwtHeader rs256 = new JwtHeader { ["alg"] = "RS256" };
            // A header asking for RS256 is refused with ArgumentException even with both claims
            // present.
            Assert.Throws<ArgumentException>(() => resolver.ResolveSigningKey(rs256, claims));
        }
    }
}
