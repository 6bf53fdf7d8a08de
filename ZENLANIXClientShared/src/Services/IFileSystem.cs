/*
 * Groups file and directory operations with a read-only flag for one file system.
 */
namespace ZENLANIX.Client.Shared.Services
{
    public interface IFileSystem
    {
		bool IsReadonly { get; }

        IFSFiles File { get; }

        IFSDirectories Directory { get; }
    }
}
