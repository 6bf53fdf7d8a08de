using System.Security.Cryptography;

namespace ZENLANIX.Client.Shared.Auth
{
    /// <summary>
    /// AES with a 128-bit key in CBC mode and zero padding, using the IV it was made with.
    /// </summary>
    public class Aes128Wrapper
    {
        private readonly byte[] iv;

        public Aes128Wrapper(byte[] iv)
        {
            this.iv = iv;
        }

        /// <summary>
        /// A null iv uses the one given to the constructor.
        /// </summary>
        public ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.KeySize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.Zeros;
                return aes.CreateDecryptor(key, iv ?? this.iv);
            }
        }
    }
}
