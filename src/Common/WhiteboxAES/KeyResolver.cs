/*
 * Derives HMAC-SHA256 signing keys for JWTs, one per token. The constructor keys an AES cipher
 * with a TLV key from embedded resources, encrypts a 16-byte block built from the component ID
 * into a base key, and wraps that same cipher in a CMAC_AES. ResolveSigningKey hashes the token's
 * jti and expiry, packs the hash into an input block, and takes a 16-byte CMAC of it under a key
 * built from the base key and the salt array. The CMAC and its cipher are shared state, so each
 * derivation runs under a lock.
 */
using System;
using LandeRen.Foundation.Common.Properties;
using System.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public class KeyResolver
    {
        private static readonly byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Shared with cmacAES. Each cmacAES.init re-keys it, so after the first derivation it no
        /// longer holds the resource key.
        /// </summary>
        private readonly CipherAES aesCipher;
        private readonly CMAC_AES cmacAES;
        
        private byte[] baseKey;
        private object resolverLock = new object();

        public KeyResolver(string componentID)
        {
            aesCipher = new CipherAES();

            try
            {
                byte[] cipher = Resources.cipher;
                // Any failure here is logged and rethrown, so construction fails.
                aesCipher.init(CipherAES.ENCRYPT_MODE, new KeyTLV(cipher));
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                Log.WriteError(ex);
                throw;
            }
            cmacAES = new CMAC_AES(aesCipher);

            // The suffix gives at least six UTF-8 bytes even for an empty ID; "AB" gives "AB0000".
            string part1 = componentID + "000000";
            byte[] part1Bytes = System.Text.Encoding.UTF8.GetBytes(part1);
            // Layout: bytes 0-5 prefix, 6-7 0x0F01, 8-13 prefix again, 14-15 0x010F, which is one
            // 16-byte AES block.
            baseKey = new byte[16];
            var bytebuffer = ByteBuffer.wrap(baseKey);
            bytebuffer.put(part1Bytes, 0, 6);
            bytebuffer.putShort((short)0x0F01);
            bytebuffer.put(part1Bytes, 0, 6);
            bytebuffer.putShort((short)0x010F);

            aesCipher.doFinal(bytebuffer.array(), baseKey);
        }

        public SymmetricSecurityKey ResolveSigningKey(JwtHeader header, List<Claim> claims)
        {
            // An exact, case-sensitive match is required.
            if (header.Alg != "HS256")
                throw new ArgumentException("Only HmacSha256 supported");

            return ResolveSigningKey(claims);
        }

        public SymmetricSecurityKey ResolveSigningKey(List<Claim> claims)
        {
            SHA256Managed sha256 = new SHA256Managed();
            byte[] hash;

            Claim jti = claims.Where(x => x.Type == "jti").FirstOrDefault();
            Claim exp = claims.Where(x => x.Type == "exp").FirstOrDefault();

            if (jti == null)
                throw new ArgumentNullException("JWT ID cannot be null.");
            if (exp == null)
                throw new ArgumentNullException("Expiration cannot be null.");

            // Seconds become milliseconds; a non-integer exp makes Convert.ToInt64 throw.
            long expMillis = Convert.ToInt64(exp.Value) * 1000;

            // The hex is lowercase and padded to at least four digits: exp "1" gives 1000, so
            // "03e8" is appended to the jti.
            hash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(jti.Value + expMillis.ToString("x4")));

            byte[] newKey = new byte[16];
            for (int i = 0; i < baseKey.Length; i++)
            {
                newKey[i] = (byte)(baseKey[i] ^ KeyResolver.salt[i]);
            }

            // init and doFinal both mutate the shared CMAC and cipher. The lock keeps two
            // derivations from interleaving.
            lock (resolverLock)
            {
                cmacAES.init(new SecretKeySpec(newKey));
                newKey = cmacAES.doFinal(NistKdf(hash, 6, 16));
            }

            return new InMemorySymmetricSecurityKey(newKey);
        }

        private byte[] NistKdf(byte[] diversificationData, byte derivationConstant, int cmacLen)
        {
            // Byte 0 holds the constant, bytes 1-2 the output length in bits (128), byte 3 the
            // counter 1, and bytes 4-19 the first 16 hash bytes. Bytes 20-31 stay zero.
            var bytes = ByteBuffer.wrap(new byte[32]);
            bytes.put(derivationConstant);
            bytes.putShort((short)(cmacLen * 8));
            bytes.put((byte)0x01);
            bytes.put(diversificationData, 0, 16);

            return bytes.array();
        }
    }

    public class KeyResolverFactory
    {
        public static KeyResolver GetInstance(string componentID)
        {
            // Nothing is cached: each call re-reads the resource key and re-derives the base key.
            return new KeyResolver(componentID);
        }
    }
}
