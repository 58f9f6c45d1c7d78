using System;
using System.Runtime.InteropServices;
using Microsoft.Phone.InteropServices;

namespace MediaSharing
{
    public static class MediaComBridge
    {
        internal static MediaShare3 mediaShareComObject;
        internal static IMediaShare3 mediaShareInterface;

        public static void Initialize()
        {
            try
            {
                // The following are taken from winmedia.cpp
                Devices.Initialize();

                // The DLL is registered under this class id before MediaShare3 is constructed, so
                // the wrapper can be created from it.
                ComBridge.RegisterComDll("Applications\\Install\\4B59DA33-9AAC-49D7-8F6B-5C89EAAA0F9C\\comediashare.dll", new Guid("EBED7EAC-CDDA-49c9-B020-DB282082F587"));

                // this is our wrapper class
                mediaShareComObject = new MediaShare3();

                // convert to our C# interface, this is how we'll access the COM object
                mediaShareInterface = (IMediaShare3)mediaShareComObject;
            }
            catch (COMException ex)
            {
                Console.WriteLine("Failed to create MediaShare COM object: {0}", ex.Message);
                // console logger for phone
                throw ex;
            }

            // A failed Initialize is only logged, unlike a failed creation; the method still
            // returns normally, so callers get no sign the components are not ready.
            try
            {
                // pretty grim, sometimes this fails sometimes this doesn't ?
                mediaShareInterface.Initialize();
            }
            catch (COMException ex)
            {
                Console.WriteLine("Failed to initialize MediaShare COM components: {0}", ex.Message);
            }

        }

        public static void Uninitialize()
        {
            try
            {
                // Needs a prior Initialize, or the null interface throws NullReferenceException,
                // which is not caught; COM errors are ignored.
                mediaShareInterface.Uninitialize();
            }
            catch (COMException)
            {
            }
        }
    }
}
