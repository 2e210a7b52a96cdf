/*
 * Asks the Windows Restart Manager which processes have a given file open and returns them as
 * Process objects. FindLockers starts a session, registers the single path, then calls RmGetList
 * twice: first with no buffer to learn how many entries exist, then with an array of that size.
 * The session is ended in a finally block whichever step throws. The private structs, enum and
 * constants mirror the native layouts and codes that the imported functions read and return.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SIMULTAN.Util.Files
{
    /// <summary>
    /// Finds the processes that hold a file open, using the Windows Restart Manager
    /// </summary>
    public static class LockTools
    {
        private const int RmRebootReasonNone = 0;
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;
        /// <summary>
        /// RmGetList returns this code when the buffer is too small, and FindLockers relies on it
        /// after its first, bufferless call.
        /// </summary>
        private const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// Sequential layout keeps the fields in declaration order, so each element of the arrays
        /// passed to native code lines up with the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        private enum RM_APP_TYPE
        {
            RmUnknownApp = 0,
            RmMainWindow = 1,
            RmOtherWindow = 2,
            RmService = 3,
            RmExplorer = 4,
            RmConsole = 5,
            RmCritical = 1000
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            /// <summary>
            /// The names are marshaled inline as fixed-size character arrays, 256 and 64 characters
            /// here, the extra one holding the terminating null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;
            public RM_APP_TYPE ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            /// <summary>
            /// Marshaled as a 4-byte Win32 BOOL rather than a 1-byte value, which keeps the struct
            /// size right for the array.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
            uint nApplications, [In] RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        /// <summary>
        /// Returns the processes that currently hold the file open
        /// </summary>
        /// <param name="path">Full path of the file</param>
        /// <returns>The processes (empty when nobody holds the file)</returns>
        public static List<Process> FindLockers(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            var processes = new List<Process>();
            // A fresh GUID string gives each call its own session key, so simultaneous calls do
            // not share a session.
            string key = Guid.NewGuid().ToString();
            int res = RmStartSession(out uint handle, 0, key);
            if (res != 0)
                throw new Win32Exception(res, "Could not start a restart manager session");

            try
            {
                res = RmRegisterResources(handle, 1, new string[] { path }, 0, null, 0, null);
                if (res != 0)
                    throw new Win32Exception(res, "Could not register the file with the restart manager");

                // count starts at 0 with a null array, so the first call only reports in needed
                // how many processes hold the file.
                uint needed = 0, count = 0, reasons = RmRebootReasonNone;
                res = RmGetList(handle, out needed, ref count, null, ref reasons);
                // When nothing holds the file, the first call returns 0 and the empty list is
                // returned; any other nonzero code throws.
                if (res == ERROR_MORE_DATA)
                {
                    var infos = new RM_PROCESS_INFO[needed];
                    // count is in and out: here it is the array's capacity, and after the call it
                    // is the number of entries filled, which bounds the loop. For example, needed
                    // 3 gives an array of 3.
                    count = needed;
                    res = RmGetList(handle, out needed, ref count, infos, ref reasons);
                    if (res != 0)
                        throw new Win32Exception(res, "Could not list the processes using the file");

                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            processes.Add(Process.GetProcessById(infos[i].Process.dwProcessId));
                        }
                        catch (ArgumentException)
                        {
                            // The process has ended in the meantime
                        }
                    }
                }
                else if (res != 0)
                    throw new Win32Exception(res, "Could not list the processes using the file");
            }
            finally
            {
                // Ending the session here also runs when registration or listing throws.
                RmEndSession(handle);
            }

            return processes;
        }
    }
}
