/*
 * Declares turning an integer index into a file name string.
 */
namespace MiraLor.FileSystemInteractions.NewFileNameFormatters
{
    public interface IFileNameFormatter
    {
        string Format(int index);
    }
}
