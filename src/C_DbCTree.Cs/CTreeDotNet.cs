/*
 * Wraps a native database handle and the table handles opened from it so managed callers can read
 * rows through the Module1 functions. The constructor calls DbiInit and then opens the database at
 * the given path, and throws SystemException if either step fails. OpenTable returns an IntPtr
 * that the caller passes to the column, navigation and CloseTable methods. Each of those turns a
 * zero handle into -1, an empty string or false without calling native code. Every string argument
 * is copied into ANSI unmanaged memory that is freed right after the native call.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

public partial class CTreeDotNet : IDisposable
{
    /// <summary>
    /// Native database pointer; null means not opened or already closed, and OpenTable returns
    /// IntPtr.Zero while it is null.
    /// </summary>
    private unsafe void* m_DbHandle;

    public CTreeDotNet(string dbPath)
    {
        if (!Module1.DbiInit())
        {
            throw new SystemException("Error initializing database");
        }
        if (!InitDatabase(dbPath))
        {
            throw new SystemException("Error opening database");
        }
    }

    /// <summary>
    /// Success is judged only by whether DbiOpenDatabase returned a non-null pointer.
    /// </summary>
    private unsafe bool InitDatabase(string dbPath)
    {
        IntPtr path = Marshal.StringToHGlobalAnsi(dbPath);
        m_DbHandle = Module1.DbiOpenDatabase((sbyte*)path);
        Marshal.FreeHGlobal(path);
        return m_DbHandle != null;
    }

    /// <summary>
    /// Only clears the field and does not close anything natively; CloseDatabase makes the close
    /// call before calling this.
    /// </summary>
    private unsafe void ReleaseHandle()
    {
        if (m_DbHandle != null)
        {
            m_DbHandle = null;
        }
    }

    public unsafe int GetColumnCount(IntPtr tableHandle)
    {
        void* table = (void*)tableHandle;
        if (table == null)
        {
            return -1;
        }
        return (int)Module1.DbiGetNrCols(table);
    }

    public unsafe int GetIndexByColumnName(IntPtr tableHandle, string columnName)
    {
        void* table = (void*)tableHandle;
        if (table == null)
        {
            return -1;
        }
        // An empty name returns -1 without a native call; a null name throws
        // NullReferenceException at the Length check.
        if (columnName.Length == 0)
        {
            return -1;
        }
        IntPtr name = Marshal.StringToHGlobalAnsi(columnName);
        // The unchecked cast maps values above int.MaxValue to negatives, e.g. 0xFFFFFFFF becomes
        // -1, the same value as the error return.
        uint result = Module1.DbiGetIndexByColName(table, (sbyte*)name);
        Marshal.FreeHGlobal(name);
        return (int)result;
    }

    public unsafe int GetIntColumnValue(IntPtr tableHandle, int columnIndex)
    {
        void* table = (void*)tableHandle;
        if (table == null)
        {
            return -1;
        }
        if (columnIndex < 0)
        {
            return -1;
        }
        // A stored value of -1 cannot be told apart from the -1 error returns above.
        return Module1.DbiGetColValueIntIdx(table, (uint)columnIndex);
    }

    public unsafe string GetStringColumnValue(IntPtr tableHandle, int columnIndex, int maxLength)
    {
        void* table = (void*)tableHandle;
        if (table == null)
        {
            return string.Empty;
        }
        if (columnIndex < 0)
        {
            return string.Empty;
        }
        // One extra byte for the terminating zero: maxLength 20 gives a 21-byte buffer. For
        // maxLength int.MaxValue the unchecked sum wraps to int.MinValue and is rejected by the
        // check below.
        int bufferLength = maxLength + 1;
        if (bufferLength < 0)
        {
            return string.Empty;
        }
        // DeleteArray is called on both the failure path and the success path.
        sbyte* buffer = (sbyte*)Module1.NewArray((uint)bufferLength);
        if (!Module1.DbiGetColValueStrIdx(buffer, (uint)bufferLength, table, (uint)columnIndex))
        {
            Module1.DeleteArray(buffer);
            return string.Empty;
        }
        // Reads bytes from the buffer up to the first zero byte.
        string result = new string(buffer);
        Module1.DeleteArray(buffer);
        return result;
    }

    public unsafe IntPtr OpenTable(string tableName)
    {
        if (m_DbHandle == null)
        {
            return IntPtr.Zero;
        }
        if (tableName.Length == 0)
        {
            return IntPtr.Zero;
        }
        IntPtr name = Marshal.StringToHGlobalAnsi(tableName);
        void* result = Module1.DbiOpenTable(m_DbHandle, (sbyte*)name);
        Marshal.FreeHGlobal(name);
        return (IntPtr)result;
    }

    /// <summary>
    /// The caller owns each table handle from OpenTable and closes it here; a zero handle is
    /// ignored.
    /// </summary>
    public unsafe void CloseTable(IntPtr tableHandle)
    {
        void* table = (void*)tableHandle;
        if (table != null)
        {
            Module1.DbiCloseTable(table);
        }
    }

    public unsafe bool MoveFirst(IntPtr tableHandle, string indexName)
    {
        void* table = (void*)tableHandle;
        if (table == null)
        {
            return false;
        }
        if (indexName.Length == 0)
        {
            return false;
        }
        IntPtr index = Marshal.StringToHGlobalAnsi(indexName);
        uint result = Module1.DbiMoveFirst(table, (sbyte*)index);
        Marshal.FreeHGlobal(index);
        // A native result of 0 means success; any other code becomes false.
        return result == 0;
    }

    public unsafe bool MoveNext(IntPtr tableHandle)
    {
        void* table = (void*)tableHandle;
        if (table == null)
        {
            return false;
        }
        return Module1.DbiMoveNext(table) == 0;
    }

    public unsafe bool MoveSeek(IntPtr tableHandle, string indexName, string compareOp, string searchValue)
    {
        void* table = (void*)tableHandle;
        if (table == null)
        {
            return false;
        }
        if (indexName.Length == 0)
        {
            return false;
        }
        // Only these five operators are accepted, compared ordinally; anything else, such as "!=",
        // returns false before any memory is allocated.
        if (!compareOp.Equals("=") && !compareOp.Equals(">") && !compareOp.Equals("<") && !compareOp.Equals(">=") && !compareOp.Equals("<="))
        {
            return false;
        }
        if (searchValue.Length == 0)
        {
            return false;
        }
        IntPtr index = Marshal.StringToHGlobalAnsi(indexName);
        IntPtr op = Marshal.StringToHGlobalAnsi(compareOp);
        IntPtr value = Marshal.StringToHGlobalAnsi(searchValue);
        // All three unmanaged buffers are freed after the call, whatever its result.
        uint result = Module1.DbiSeek(table, (sbyte*)index, (sbyte*)op, (sbyte*)value, 0, 0);
        Marshal.FreeHGlobal(index);
        Marshal.FreeHGlobal(op);
        Marshal.FreeHGlobal(value);
        return result == 0;
    }

    private unsafe void CloseDatabase()
    {
        if (m_DbHandle != null)
        {
            Module1.DbiCloseDatabase(m_DbHandle);
        }
        // Clearing the field after the close makes a second call do nothing.
        ReleaseHandle();
    }

    [HandleProcessCorruptedStateExceptions]
    protected unsafe virtual void Dispose(bool disposing)
    {
        // Only the disposing path closes the native database; the other path just clears the
        // field.
        if (disposing)
        {
            CloseDatabase();
            return;
        }
        if (m_DbHandle != null)
        {
            m_DbHandle = null;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        // Suppresses finalization once the explicit dispose has run.
        GC.SuppressFinalize(this);
    }
}
