/*
 * Exception type with the three standard constructors, each passing its message and inner
 * exception straight to the base Exception.
 */
using System;

namespace MiraLor.Exceptions
{
    [Serializable]
    public class OpenFilesManagerException : Exception
    {
        public OpenFilesManagerException()
            : base()
        { }

        public OpenFilesManagerException(string message)
            : base(message)
        { }

        public OpenFilesManagerException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
