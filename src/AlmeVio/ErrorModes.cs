/*
 * Win32 SetErrorMode bit flags, combinable with bitwise OR; SYSTEM_DEFAULT, 0, sets none of them.
 */
namespace AlmeVio
{
    internal enum ErrorModes : uint
    {
        SYSTEM_DEFAULT = 0x0,
        SEM_FAILCRITICALERRORS = 0x0001,
        SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
        SEM_NOGPFAULTERRORBOX = 0x0002,
        SEM_NOOPENFILEERRORBOX = 0x8000
    }
}
