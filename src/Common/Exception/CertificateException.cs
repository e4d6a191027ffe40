/*
 * Exception for certificate failures. GenerateToken throws it when no certificate matches the
 * thumbprint, and wraps every other failure in its signing block in it, keeping the cause as
 * inner.
 */
using System;
using System.Runtime.Serialization;

namespace LandeRen.Foundation.Common.Exception
{
    public class CertificateException : System.Exception
    {
        public CertificateException() { }
        public CertificateException(string message) : base(message) { }
        public CertificateException(string message, System.Exception inner) : base(message, inner) { }
        public CertificateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
