using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace BrilaLix.Common
{
    public static class ProcessDetails
    {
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

        const int ProcessBasicInformationClass = 0;

        [DllImport("ntdll.dll")]
        static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);

        public static string CurrentProcessParentFullPath
        {
            get
            {
                ProcessBasicInformation info = new ProcessBasicInformation();
                int returnLength;
                NtQueryInformationProcess(Process.GetCurrentProcess().Handle, ProcessBasicInformationClass, ref info, Marshal.SizeOf(info), out returnLength);
                return Process.GetProcessById(info.InheritedFromUniqueProcessId.ToInt32()).MainModule.FileName;
            }
        }

        public static string CurrentProcessParentFileName
        {
            get
            {
                return Path.GetFileName(CurrentProcessParentFullPath);
            }
        }
    }
}
