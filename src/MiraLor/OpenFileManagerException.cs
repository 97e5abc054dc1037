/*
 * Abstract base exception that passes its message straight to System.Exception; only subclasses
 * can be thrown.
 */
using System;

namespace MiraLor
{
    public abstract class OpenFileManagerException : Exception
    {
        public OpenFileManagerException(string message) : base(message)
        {
        }
    }
}
