/*
 * Adds file copying and stream opening, with access set by FileFlags, to the shared operations.
 */
using System.IO;

namespace ZENLANIX.Client.Shared.Services
{
    public interface IFSFiles: IFSCommonOperation
    {
		bool Copy(string from, string to, bool overwrite);

        Stream OpenStream(string file, FileFlags access);
    }
}
