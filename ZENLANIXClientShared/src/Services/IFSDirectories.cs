/*
 * Extends the shared existence, delete and move operations with directory creation and listing of
 * contained files and subdirectories.
 */
using System.Collections.Generic;

namespace ZENLANIX.Client.Shared.Services
{
    public interface IFSDirectories: IFSCommonOperation
    {
		void Create(string directory);

        IEnumerable<string> GetFiles(string directory);

        IEnumerable<string> GetDirectories(string directory);
    }
}
