/*
 * Debug helpers: wrappers that run an action, a builder for exception messages, and trace output
 * through System.Diagnostics.Debug with a fixed prefix.
 */
using System;
using System.Windows;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace DlnaApplication.Utils
{
    public class DebugUtils
    {
        private const String debugPrefix = "DBGMSG: ";

        /// <summary>
        /// No try/catch, so any exception from the action reaches the caller.
        /// </summary>
        public static void tryCatchInDebugOnly(Action a, String failMessage = null)
        {
            a();
        }

        public static void tryCatchMessageInDebugOnly(Action a, String failMessage = null)
        {
            // Only InvalidOperationException is swallowed; other exceptions propagate.
            try
            {
                a();
            }
            catch (InvalidOperationException)
            {
            }
        }

        public static void printExceptionToTrace(String failMessage, Exception ex)
        {
            if (failMessage != null)
            {
                failMessage += ": " + ex.Message;
            }
            else
            {
                failMessage = ex.Message;
            }

            // ComException has extra error code
            if (ex.GetType() == typeof(COMException))
            {
                // The exact type is compared, so subclasses of COMException get no error code
                // appended.
                COMException comEx = (COMException)ex;
                failMessage += String.Format(", COM ErrorCode=0x{0:x}", comEx.ErrorCode);
            }
        }

        public static void DebugMessageBox(String str)
        {
        }

        public static void printTrace(String str)
        {
            // Debug.WriteLine is compiled out of builds without DEBUG.
            System.Diagnostics.Debug.WriteLine(debugPrefix + str);
        }

        public static void printConsole(String str)
        {
            System.Diagnostics.Debug.WriteLine(debugPrefix + str);
        }
    }
}
