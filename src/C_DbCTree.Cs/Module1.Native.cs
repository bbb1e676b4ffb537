/*
 * Declares the native entry points that a database interface layer calls: record and index
 * routines from the ctree library, Win32 critical-section and Sleep calls, C runtime memory,
 * number and string helpers, and constructors for native String, Date, Time and DateTime objects.
 * Callers pass raw pointers, so buffers cross to native code as they are, with no managed copying.
 * Every extern suppresses the unmanaged-code security stack walk. Memory comes from the C runtime
 * malloc and goes back through free, and AllocData builds on that pair to size a field's data
 * buffer. Small wrappers at the end forward the Long and Bin column accessors to their Int and Arb
 * counterparts.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    /// <summary>
    /// The security attribute drops the runtime's per-call permission check for unmanaged code.
    /// MethodImplOptions.PreserveSig hands the native short return value straight back to the
    /// caller instead of turning it into an exception.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [DllImport("ctree")]
    internal static extern short INTISAM(short arg0, short arg1, short arg2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern short CMPIFIL(ifil* __ptr);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern int DATENT(short arg0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern short ADDREC(short arg0, void* arg1);

    /// <summary>
    /// A critical section has to be initialized here before any Enter or Leave call, and deleted
    /// only after the last Leave. Each Enter must be matched by a Leave on the same thread. StdCall
    /// matches the Win32 calling convention.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32", EntryPoint = "InitializeCriticalSection", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    internal static extern void InitializeCriticalSection(_RTL_CRITICAL_SECTION* arg0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32", EntryPoint = "EnterCriticalSection", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    internal static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* arg0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32", EntryPoint = "LeaveCriticalSection", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    internal static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* arg0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32", EntryPoint = "DeleteCriticalSection", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = true)]
    internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* arg0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal static extern unsafe void delete(void* arg0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal static extern void DeleteArray(void* p0);

    /// <summary>
    /// The variable-length record calls (REDVREC, ADDVREC, RWTVREC) take an int length alongside
    /// the buffer pointer, unlike the fixed forms ADDREC and RWTREC, which take only the pointer.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe short REDVREC(short arg0, void* arg1, int arg2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern short RWTREC(short arg0, void* arg1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [DllImport("ctree")]
    internal static extern unsafe short GTREC(short arg0, void* arg1, void* arg2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [DllImport("ctree")]
    internal static extern unsafe short NXTREC(short arg0, void* arg1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [DllImport("ctree")]
    internal static extern unsafe short GTEREC(short arg0, void* arg1, void* arg2);

    /// <summary>
    /// The V-suffixed search calls add an int pointer after the two buffers. Because it is a
    /// pointer, the native side can write a value back through it, so it must point at writable
    /// storage that outlives the call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe short GTVREC(short arg0, void* arg1, void* arg2, int* arg3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe short EQLVREC(short arg0, void* arg1, void* arg2, int* arg3);

    /// <summary>
    /// Blocks the calling thread for the given number of milliseconds. A value of 0 gives up the
    /// rest of the thread's time slice. SetLastError makes the runtime capture the Win32 error
    /// code, which can then be read with Marshal.GetLastWin32Error.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32", EntryPoint = "Sleep", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    internal static extern void Sleep(uint dwMilliseconds);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [DllImport("ctree")]
    internal static extern unsafe short EQLREC(short arg0, void* arg1, void* arg2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe short FRSSET(short arg0, void* arg1, void* arg2, short arg3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe short FRSVSET(short arg0, void* arg1, void* arg2, short arg3, int* arg4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern short LKISAM(short arg0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* GETCTREE(sbyte* xfile);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern short CLISAM();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("ctree")]
    internal static extern unsafe short OPNRFIL(short __filno, sbyte* xfile, short arg2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* WCHCTREE();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("ctree")]
    internal static extern short CLRFIL(short arg0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("ctree")]
    internal static extern unsafe int GETDODA(short arg0, int arg1, void* arg2, short arg3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe short ADDVREC(short arg0, void* arg1, int arg2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe short RWTVREC(short arg0, void* arg1, int arg2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe short LTVREC(short arg0, void* arg1, void* arg2, int* arg3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe short LTEVREC(short arg0, void* arg1, void* arg2, int* arg3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe short FRSVREC(short arg0, void* arg1, int* arg2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern short DELREC(short xfile);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe short GTEVREC(short arg0, void* arg1, void* arg2, int* arg3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("ctree")]
    internal static extern unsafe short LTEREC(short arg0, void* arg1, void* arg2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [DllImport("ctree")]
    internal static extern unsafe short FRSREC(short xfile, void* arg1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern short DELVREC(short arg0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe sbyte* TFRMKEY(short xfile, void* arg1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe short NXTVREC(short arg0, void* arg1, int* arg2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [DllImport("ctree")]
    internal static extern unsafe short LTREC(short arg0, void* arg1, void* arg2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int GETVLEN(short arg0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [DllImport("ctree")]
    internal static extern unsafe int GETIFIL(short __filno, int arg1, void* arg2);

    /// <summary>
    /// Raw malloc of p0 bytes. The memory is not zeroed, and by the C standard the call returns
    /// null when the allocation fails.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt", EntryPoint = "malloc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal static extern unsafe void* NewArray(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt", EntryPoint = "malloc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal static extern unsafe void* @new(uint p0);

    /// <summary>
    /// atoi parses a leading decimal integer from a null-terminated byte string and returns 0 when
    /// no digits are found. _atoi64 does the same into a 64-bit long.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt", EntryPoint = "atoi", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal static extern unsafe int atoi(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt", EntryPoint = "_atoi64", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal static extern long _atoi64(sbyte* p0);

    /// <summary>
    /// Compares at most p2 bytes and stops early at a null byte. The sign of the result orders the
    /// strings, and 0 means they are equal over that span. strnicmp below is the case-insensitive
    /// form.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt", EntryPoint = "strncmp", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal static extern unsafe int strncmp(sbyte* p0, sbyte* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt", EntryPoint = "strnicmp", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal static extern unsafe int strnicmp(sbyte* p0, sbyte* p1, uint p2);

    /// <summary>
    /// The String, Time, Date and CslAddLibInfo construct functions take a pointer of the same type
    /// they return. The caller supplies the storage and gets back a pointer to the initialized
    /// object.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern String* StringConstruct(String* p0, String* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern String* StringConstruct(String* p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern String* StringConstruct(String* p0);

    /// <summary>
    /// Counterpart to the StringConstruct overloads; StringCStr returns the object's contents as a
    /// null-terminated byte pointer.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void StringDestruct(String* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* StringCStr(String* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern String* StringAssign(String* p0, String* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Time* TimeConstruct(Time* p0, short p1, short p2, short p3, short p4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Date* DateConstruct(Date* p0, uint p1, uint p2, uint p3);

    /// <summary>
    /// U1 marshals the bool as a single byte rather than the default four-byte Win32 BOOL. The same
    /// applies to the bool argument of DateTimeFromString.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool DateTimeSet(DateTime* arg0, Date arg1, Time arg2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern DateTime* DateTimeConstruct(DateTime* p0, long p1);

    /// <summary>
    /// Parses the String into the DateTime using the given format enum. The bool return reports
    /// whether parsing succeeded.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool DateTimeFromString(DateTime* p0, String* p1, DateTime.StrFmtE p2, [MarshalAs(UnmanagedType.U1)] bool p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern String* DateTimeToString(DateTime* p0, String* p1, DateTime.StrFmtE p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern CslAddLibInfo* CslAddLibInfoConstruct(CslAddLibInfo* p0, sbyte* p1, sbyte* p2, sbyte* p3);

    /// <summary>
    /// Makes sure field-&gt;data holds at least size bytes. It only ever grows the buffer, so a
    /// buffer that is already large enough is left as it is. When the buffer grows, the old bytes
    /// are not copied into the new one.
    /// </summary>
    internal static void AllocData(DbiFieldData* field, uint size)
    {
        uint allocated = field->size;
        // Example: with field->size 16, a request for 8 changes nothing. A request for 32 frees
        // the old block, mallocs 32 bytes and records 32.
        if (allocated < size)
        {
            // A recorded size of 0 means no buffer has been allocated yet, so there is nothing to
            // free.
            if (allocated > 0u)
            {
                delete(field->data);
            }
            // The new size is recorded after the allocation, so field->size always reflects the
            // most recent request that grew the buffer.
            field->data = NewArray(size);
            field->size = size;
        }
    }

    /// <summary>
    /// Returns a fixed version number as an unsigned 32-bit value.
    /// </summary>
    internal static uint DbiCtreeGetVersion() { return 50398984u; }

    /// <summary>
    /// Long columns are read through the 32-bit Int accessor, so a Long value has the same range as
    /// an int here.
    /// </summary>
    internal static int DbiGetColValueLongIdx(void* pHandle, uint idx) { return DbiGetColValueIntIdx(pHandle, idx); }

    /// <summary>
    /// Binary columns share the arbitrary-length path. pLenDest is handed through unchanged, so it
    /// carries whatever length contract the Arb accessor uses.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool DbiGetColValueBinIdx(sbyte* pDest, uint* pLenDest, void* pHandle, uint idx) { return DbiGetColValueArbIdx(pDest, pLenDest, pHandle, idx); }

    /// <summary>
    /// Binary writes forward the source pointer and length unchanged to the arbitrary-length
    /// setter.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool DbiSetColValueBinIdx(sbyte* pSrc, uint len, void* pHandle, uint idx) { return DbiSetColValueArbIdx(pSrc, len, pHandle, idx); }

    /// <summary>
    /// Long writes go through the Int setter with the same 32-bit value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool DbiSetColValueLongIdx(void* pHandle, uint idx, int Data) { return DbiSetColValueIntIdx(pHandle, idx, Data); }
}
