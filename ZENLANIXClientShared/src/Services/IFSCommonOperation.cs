/*
 * Declares existence checks, deletion and moves shared by file and directory operations.
 */
namespace ZENLANIX.Client.Shared.Services
{
    public interface IFSCommonOperation
    {
		bool Exists(string file);

        void Delete(string file);

        bool Move(string from, string to, bool overwrite);
    }
}
