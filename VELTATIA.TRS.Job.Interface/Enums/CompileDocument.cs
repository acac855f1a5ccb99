namespace VELTATIA.TRS.Job.Interface.Enums
{
    /// <summary>
    /// Bits of the job options' CompileDocuments mask: which modules' leaves a compile job
    /// compiles, for locked (low bits) and unlocked (high bits) leaves.
    /// </summary>
    [System.Flags]
    public enum CompileDocument : uint
    {
        LockedM1 = 0x0001,
        LockedM2 = 0x0002,
        LockedM3 = 0x0004,
        LockedM4 = 0x0008,
        LockedM5 = 0x0010,
        UnlockedM1 = 0x0100,
        UnlockedM2 = 0x0200,
        UnlockedM3 = 0x0400,
        UnlockedM4 = 0x0800,
        UnlockedM5 = 0x1000
    }
}
