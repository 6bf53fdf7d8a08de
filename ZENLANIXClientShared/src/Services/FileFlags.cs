using System;

namespace ZENLANIX.Client.Shared.Services
{
    [Flags]
    public enum FileFlags
    {
        Read = 1,
        Write = 2
    }
}
