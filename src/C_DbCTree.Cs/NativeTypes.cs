using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The c-tree file description that GETIFIL fills: record length and each index's name and field.
[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
internal unsafe struct ifil
{
    public int reclen;
    public short nidx;
    public fixed short keyfield[8];
    public fixed sbyte keyname[8 * 32];
}

/// <summary>
/// 40 bytes is the size of CRITICAL_SECTION in a 64-bit process. It must not be moved or copied
/// once initialized.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
internal struct _RTL_CRITICAL_SECTION
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct Time
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct Date
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct DateTime
{
    public enum StrFmtE
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct CslAddLibInfo
{
}

// One column's value after a move: its type and length, and the data that AllocData sizes.
[StructLayout(LayoutKind.Explicit, Size = 24)]
[NativeCppClass]
internal unsafe struct DbiFieldData
{
    /// <summary>
    /// Data sits at 8 and size at 16, which assumes 8-byte pointers. Size is the buffer capacity
    /// that AllocData keeps.
    /// </summary>
    [FieldOffset(0)] public int type;
    [FieldOffset(4)] public uint length;
    [FieldOffset(8)] public void* data;
    [FieldOffset(16)] public uint size;
}
