/*
 * Implements IVersionProvider for the shared client library, with fixed behaviour and no state.
 * GetCertData returns one literal built into the code on every call, and GetVersion returns no
 * value but throws NotSupportedException.
 */
using System;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Services;
using Xamarin.Forms;
using ZENLANIX.Client.Shared;
using Newtonsoft.Json;

namespace VellaZo.PhoneBook.Services
{
    /// <summary>
    /// Holds no fields, so every instance returns the same results and needs no setup before use.
    /// </summary>
    public class VersionProvider : IVersionProvider
    {
        /// <summary>
        /// Hands the client-certificate data to the shared client library; the same string is
        /// returned on every call.
        /// </summary>
        public string GetCertData()
        {
            // The literal is returned as is, with no decoding or checks here, so editing it
            // changes what every caller receives.
            return "PehYcT9/HMN7FYU7OvPjgzxvQcHuIrevSeWKiq2Bs3+UJXSmR7x7EyyIJANkR0gcbpX55aDwVMBZ9ZcZhcDn7QP1NH5AUHx1xOm3WyI03FaQUt6scShT+CMNJmuubItkv/dNcQVAWcheVCl7khtusWgiNTfPMetU6Dnlrzb+PUN8RmpicGdV1YMbqx8Qftd8Kens+quUgy3HR742Nvxqan6Ts042U6YYYouIHNXQnlxoP9T/0Zyoy9wqrJK+Gh6myCUL/EAklbZuCXaTf9KD9xv2105MuitEFXSyeak9NqnpXfVlG+Rujxxlx1w5GsyDtpVzzDA+6K+lo3rRSPlUqe1ldD89sUk9ETDmuMW/bCJknP7+iQ8gl+ymjsId1aoYNplSombZZLTZVI15zVkfG8UXVtVQ5PiXcKeQzRcPFJf768pDymzK20OY/frJtAhZxOCq6tsuq2QWXvlowIhz9pfNjwgl+FBXPom6WsHblwkm5Olpwuv+ifbr5WX3UeLnUFafQRhiB8MTCsWfYsGg39k9ShU5S357QsPjQDMQ8jd5CXLraNpFbw5Rgo0MYJD1YFhquoPWIRyuNZbFlq7SMEhijeE14YgqG6y/HJUb19JbJvdz8B7teHdP6drfGM2/DjXDshuvhWdOxzzQG8Si40e2995HHJ7PNFym+2yM/RXMQfb0sa4phvZkW9so3MkeSo/MuVoZ7D4sbAoQWvGcKIsyTv8GbmC6HloLlZn7LT4xA3Fy5dTlanycKEpYP/zdRVsOdm363421FSwYNmxmvY/C4pUpfOlja9BhsVp+wUGrb6IqK89MFyMefVkF7oR2v1iZtoO7DUAf771KFwBffew/Iy5FRgiwGj1fH6R7T4M1X0JC65oXMgHe37faeXVxmv/TEdypkX7tyNZekSoInr/Axfs6gIDsD8gz4N9SHb1utYHtXkdpX/v1kYtXpvO3ONIbwCyJFPzDW7NVu69zgYEtb8AXR4w8NdBo6HuEFTr1EEstQXem66YpWwBpiPdha3MuBMjTeocjXNZqu+nMKK6E4fU5oocCDH9IeGObJblL8bED4A2s1TCd5cgu743QS2ZBOWGc+f5COdFq+DWD7vRT/r99LFbO+DSSSO9C+9JNR2kY7817zdzVjgFegjmVsh/Wjpec99keSDq";
        }

        public string GetVersion()
        {
            // Every call ends here, so a caller asking for the version gets this exception rather
            // than a string.
            throw new NotSupportedException();
        }
    }
}
