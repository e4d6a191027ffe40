/*
 * Defines the license-related exception types. LicensingClient throws LicenseNotVerifiedException
 * for configuration errors and unknown failures, and LicenseLimitException or
 * LicenseExpiredException for specific error codes from the license service. Every type has the
 * same four constructors as Exception, including the protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;


namespace LandeRen.Foundation.Licensing
{
    [Serializable()]
    public class LicenseLimitException : Exception
    {
        public LicenseLimitException() : base() { }
        /// <summary>
        /// The protected (SerializationInfo, StreamingContext) constructor lets a [Serializable]
        /// exception be rebuilt when it is deserialized.
        /// </summary>
        protected LicenseLimitException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public LicenseLimitException(string message) : base(message) { }

        public LicenseLimitException(string message, Exception innerException) : base(message, innerException) { }
    }
    
    [Serializable()]
    public class LicenseMissingException : Exception
    {
        public LicenseMissingException() : base() { }
        protected LicenseMissingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public LicenseMissingException(string message) : base(message) { }

        public LicenseMissingException(string message, Exception innerException) : base(message, innerException) { }
    }
    
    [Serializable()]
    public class LicenseExpiredException : Exception
    {
        public LicenseExpiredException() : base() { }
        protected LicenseExpiredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public LicenseExpiredException(string message) : base(message) { }

        public LicenseExpiredException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// FatalException is declared in the licensing namespace alongside the license exceptions.
    /// </summary>
    [Serializable()]
    public class FatalException : Exception
    {
        public FatalException() : base() { }
        protected FatalException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public FatalException(string message) : base(message) { }

        public FatalException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// LicenseNotVerifiedException is the catch-all in LicensingClient, used for missing
    /// configuration, unmatched error codes and replies that carry neither a body nor error data.
    /// </summary>
    [Serializable()]
    public class LicenseNotVerifiedException : Exception
    {
        public LicenseNotVerifiedException() : base() { }
        protected LicenseNotVerifiedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public LicenseNotVerifiedException(string message) : base(message) { }

        public LicenseNotVerifiedException(string message, Exception innerException) : base(message, innerException) { }
    }

}
