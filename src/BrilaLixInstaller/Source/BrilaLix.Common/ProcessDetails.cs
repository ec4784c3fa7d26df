/*
 * Finds the executable path of the process that started this one. NtQueryInformationProcess fills
 * the basic information with the parent's id, and that process is then opened to read its main
 * module path. Every failure gives an empty string, not an exception. CurrentProcessParentFileName
 * cuts that path down to its file name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace BrilaLix.Common
{
    public static class ProcessDetails
    {
        /// <summary>
        /// The sequential layout and pointer-sized fields give the struct the size the native call
        /// checks, since Marshal.SizeOf passes that size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct ProcessBasicInformation
        {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        /// <summary>
        /// Information class 0 asks for this basic-information layout.
        /// </summary>
        const int ProcessBasicInformationClass = 0;

        [DllImport("ntdll.dll")]
        static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);

        public static string CurrentProcessParentFullPath
        {
            get
            {
                ProcessBasicInformation info = new ProcessBasicInformation();
                int returnLength;
                using (Process current = Process.GetCurrentProcess())
                {
                    // A negative status means the query failed, so there is no parent id to use.
                    if (NtQueryInformationProcess(current.Handle, ProcessBasicInformationClass, ref info, Marshal.SizeOf(info), out returnLength) < 0)
                    {
                        return string.Empty;
                    }
                    try
                    {
                        // GetProcessById throws ArgumentException when no process has that id.
                        using (Process parent = Process.GetProcessById(info.InheritedFromUniqueProcessId.ToInt32()))
                        {
                            // A process that started after this one only took over the id of a parent that has exited.
                            return parent.StartTime <= current.StartTime ? parent.MainModule.FileName : string.Empty;
                        }
                    }
                    catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is Win32Exception)
                    {
                        // The parent has exited, or its main module can't be read (another bitness, no access).
                        return string.Empty;
                    }
                }
            }
        }

        public static string CurrentProcessParentFileName
        {
            get
            {
                // An empty path gives an empty file name, so failures still come back as an empty
                // string.
                return Path.GetFileName(CurrentProcessParentFullPath);
            }
        }
    }
}
