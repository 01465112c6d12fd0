/*
 * An exception type for installer errors. Its three public constructors pass no message, a
 * message, or a message with an inner exception to Exception, and it is marked serializable with a
 * protected deserialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Obrefen.CalveLor.Installer
{
    [Serializable()]
    public class InstallerException : Exception
    {
        public InstallerException()
        {
        }

        public InstallerException(string message)
            : base(message)
        {
        }

        public InstallerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InstallerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
