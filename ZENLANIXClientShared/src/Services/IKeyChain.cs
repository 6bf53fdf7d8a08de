/*
 * Declares internal reading, setting, saving and deleting of byte-array keys by name.
 */
namespace ZENLANIX.Client.Shared.Services
{
    interface IKeyChain
    {
		byte[] GetKey(string key);

		bool SetKey(string key, byte[] value);

		bool SaveKey(string name, byte[] value);

		bool DeleteKey(string name);
    }
}
