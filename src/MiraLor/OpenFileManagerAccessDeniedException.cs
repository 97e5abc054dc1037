/*
 * Concrete exception whose Message is just the given path, forwarded through the abstract base.
 */
namespace MiraLor
{
    public class OpenFileManagerAccessDeniedException : OpenFileManagerException
    {
        public OpenFileManagerAccessDeniedException(string path) : base(path)
        {
        }
    }
}
