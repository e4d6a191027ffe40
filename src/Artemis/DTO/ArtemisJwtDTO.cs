/*
 * Decoded token contents returned by ParseToken. iat and Counter are 0 when their claims are
 * missing or unparsable. Confirmation holds the deserialised cnf key.
 */
using System;
namespace LandeRen.Foundation.Artemis.DTO
{
    public sealed class ArtemisJwtDTO
    {
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public long iat { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public ulong Counter { get; set; }
        public ArtemisConfirmation Confirmation { get; set; }
    }
}
