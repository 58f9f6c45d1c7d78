// Stand-in for Microsoft.Phone.InteropServices.ComBridge (OEM interop of Microsoft.Phone.dll): the engine here is managed, nothing to register.
using System;

namespace Microsoft.Phone.InteropServices
{
    public static class ComBridge
    {
        public static void RegisterComDll(string componentPath, Guid classId)
        {
        }
    }
}
