/*
 * Wraps the JWK carried in a token's cnf confirmation claim.
 */
using System;

namespace LandeRen.Foundation.Artemis.DTO
{
    [Serializable]
    public sealed class ArtemisConfirmation
    {
        public ArtemisJwk jwk { get; set; }
    }
}
