/* Stand-in for Windows' ntdll.dll, which this machine does not have: only the one call that
   BrilaLix.Common.ProcessDetails makes. Its NtQueryInformationProcess answers ProcessBasicInformation
   for the calling process (the only one the program asks about): InheritedFromUniqueProcessId is its
   parent, getppid(). Build: gcc -shared -fPIC -o libntdll.so stubs/ntdll.c (Mono loads libntdll.so for
   DllImport("ntdll.dll") when it stands beside BrilaLix.Common.dll). */
#include <stdint.h>
#include <unistd.h>

typedef struct
{
    intptr_t ExitStatus;
    void *PebBaseAddress;
    uintptr_t AffinityMask;
    intptr_t BasePriority;
    uintptr_t UniqueProcessId;
    uintptr_t InheritedFromUniqueProcessId;
} ProcessBasicInformation;

int NtQueryInformationProcess(void *processHandle, int processInformationClass,
                              ProcessBasicInformation *processInformation,
                              unsigned int processInformationLength, unsigned int *returnLength)
{
    processInformation->UniqueProcessId = (uintptr_t)getpid();
    processInformation->InheritedFromUniqueProcessId = (uintptr_t)getppid();
    if (returnLength)
    {
        *returnLength = sizeof(ProcessBasicInformation);
    }
    return 0;
}
