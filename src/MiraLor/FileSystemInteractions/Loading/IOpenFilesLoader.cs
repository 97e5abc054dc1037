/*
 * Declares loading a sequence of OpenFile entries in one call.
 */
using MiraLor.FileSystemInteractions.XmlSerialization;
using System.Collections.Generic;

namespace MiraLor.FileSystemInteractions.Loading
{
    public interface IOpenFilesLoader
    {
        IEnumerable<OpenFile> Load();
    }
}
