/*
 * Signs a short token with a freshly generated RSA key. GenerateRsaKeys creates a new 2048-bit
 * pair and exports it twice as XML, with and without the private parameters. CreateJwtTokenRsa
 * checks its string inputs, loads the private XML into a provider and signs sub, iss, aud, nbf and
 * exp with RSA-SHA256. The key pair exists only within one call, and its public half is not
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace LandeRen.Foundation.Common.Jwt
{
    public class RsaKeyGeneration
    {
        private static RsaKeyGenerationResult GenerateRsaKeys()
        {
            // The constructor argument is the key size in bits. ToXmlString(true) includes the
            // private parameters; ToXmlString(false) holds only the modulus and exponent.
            var rsa = new RSACryptoServiceProvider(2048);

            return new RsaKeyGenerationResult
            {
                PublicAndPrivateKey = rsa.ToXmlString(true),
                PublicKeyOnly = rsa.ToXmlString(false)
            };
        }

        private static string CreateJwtTokenRsa(string issuer, string subject, string audience, DateTime notBefore,
            DateTime expires)
        {
            // A null, empty or whitespace-only issuer, subject or audience is rejected before any
            // key is generated.
            if (string.IsNullOrWhiteSpace(issuer))
            {
                throw new ArgumentNullException(
                    "Issuer must have a non empty value.");
            }

            if (string.IsNullOrWhiteSpace(subject))
            {
                throw new ArgumentNullException(
                    "Subject must have a non empty value.");
            }

            if (string.IsNullOrWhiteSpace(audience))
            {
                throw new ArgumentNullException(
                    "Audience must have a non empty value.");
            }

            var rsa = new RSACryptoServiceProvider();
            var keyResult = GenerateRsaKeys();

            rsa.FromXmlString(keyResult.PublicAndPrivateKey);

            var tokenHandler = new JwtSecurityTokenHandler();

            var claims = new List<Claim>
            {
                new Claim("sub", subject)
            };


            var jwtToken = new JwtSecurityToken
            (
                issuer: issuer,
                audience: audience,
                claims: claims,
                notBefore: notBefore,
                expires: expires,
                signingCredentials: new SigningCredentials(
                    new RsaSecurityKey(rsa),
                    "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256",
                    "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256")
            );


            var token = tokenHandler.WriteToken(jwtToken);

            Console.WriteLine("Token string: {0}", token);

            return token;
        }
    }

}
