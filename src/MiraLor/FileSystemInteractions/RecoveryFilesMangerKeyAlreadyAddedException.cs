/*
 * Plain Exception subclass offering only a parameterless and a message constructor, both
 * forwarding to the base.
 */
using System;

namespace MiraLor.FileSystemInteractions
{
    public class RecoveryFilesMangerKeyAlreadyAddedException : Exception
    {
        public RecoveryFilesMangerKeyAlreadyAddedException()
            : base()
        { }

        public RecoveryFilesMangerKeyAlreadyAddedException(string message)
            : base(message)
        { }
    }
}
