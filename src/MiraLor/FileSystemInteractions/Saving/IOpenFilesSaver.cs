/*
 * Declares a single save call that takes an OpenFilesManager argument.
 */
namespace MiraLor.FileSystemInteractions.Saving
{
    public interface IOpenFilesSaver
    {
        void Save(OpenFilesManager openFilesManager);
    }
}
