using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

public partial class CTreeDotNet : IDisposable
{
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

    private unsafe bool InitDatabase(string dbPath)
    {
        IntPtr intPtr = Marshal.StringToHGlobalAnsi(dbPath);
        m_DbHandle = Module1.DbiOpenDatabase((sbyte*)(void*)intPtr);
        Marshal.FreeHGlobal(intPtr);
        return m_DbHandle != null;
    }

    private unsafe void ReleaseHandle()
    {
        if (m_DbHandle != null)
        {
            m_DbHandle = null;
        }
    }

    public unsafe int GetColumnCount(IntPtr tableHandle)
    {
        void* ptr = (void*)tableHandle;
        if (ptr == null)
        {
            return -1;
        }
        return (int)Module1.DbiGetNrCols(ptr);
    }

    public unsafe int GetIndexByColumnName(IntPtr tableHandle, string columnName)
    {
        void* ptr = (void*)tableHandle;
        if (ptr == null)
        {
            return -1;
        }
        if (columnName.Length == 0)
        {
            return -1;
        }
        IntPtr intPtr = Marshal.StringToHGlobalAnsi(columnName);
        sbyte* ptr2 = (sbyte*)(void*)intPtr;
        uint result = Module1.DbiGetIndexByColName(ptr, ptr2);
        Marshal.FreeHGlobal((IntPtr)(void*)ptr2);
        return (int)result;
    }

    public unsafe int GetIntColumnValue(IntPtr tableHandle, int columnIndex)
    {
        void* ptr = (void*)tableHandle;
        if (ptr == null)
        {
            return -1;
        }
        if (columnIndex < 0)
        {
            return -1;
        }
        return Module1.DbiGetColValueIntIdx(ptr, (uint)columnIndex);
    }

    public unsafe string GetStringColumnValue(IntPtr tableHandle, int columnIndex, int maxLength)
    {
        void* ptr = (void*)tableHandle;
        if (ptr == null)
        {
            return string.Empty;
        }
        if (columnIndex < 0)
        {
            return string.Empty;
        }
        int num = maxLength + 1;
        if (num < 0)
        {
            return string.Empty;
        }
        sbyte* ptr2 = (sbyte*)Module1.NewArray((uint)num);
        if (!Module1.DbiGetColValueStrIdx(ptr2, (uint)num, ptr, (uint)columnIndex))
        {
            Module1.DeleteArray(ptr2);
            return string.Empty;
        }
        string result = new string(ptr2);
        Module1.DeleteArray(ptr2);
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
        IntPtr intPtr = Marshal.StringToHGlobalAnsi(tableName);
        sbyte* ptr = (sbyte*)(void*)intPtr;
        void* result = Module1.DbiOpenTable(m_DbHandle, ptr);
        Marshal.FreeHGlobal((IntPtr)(void*)ptr);
        return (IntPtr)result;
    }

    public unsafe void CloseTable(IntPtr tableHandle)
    {
        void* ptr = (void*)tableHandle;
        if (ptr != null)
        {
            Module1.DbiCloseTable(ptr);
        }
    }

    public unsafe bool MoveFirst(IntPtr tableHandle, string indexName)
    {
        void* ptr = (void*)tableHandle;
        if (ptr == null)
        {
            return false;
        }
        if (indexName.Length == 0)
        {
            return false;
        }
        IntPtr intPtr = Marshal.StringToHGlobalAnsi(indexName);
        sbyte* ptr2 = (sbyte*)(void*)intPtr;
        uint result = Module1.DbiMoveFirst(ptr, ptr2);
        Marshal.FreeHGlobal((IntPtr)(void*)ptr2);
        return result == 0;
    }

    public unsafe bool MoveNext(IntPtr tableHandle)
    {
        void* ptr = (void*)tableHandle;
        if (ptr == null)
        {
            return false;
        }
        return Module1.DbiMoveNext(ptr) == 0;
    }

    public unsafe bool MoveSeek(IntPtr tableHandle, string indexName, string compareOp, string searchValue)
    {
        void* ptr = (void*)tableHandle;
        if (ptr == null)
        {
            return false;
        }
        if (indexName.Length == 0)
        {
            return false;
        }
        if (!compareOp.Equals("=") && !compareOp.Equals(">") && !compareOp.Equals("<") && !compareOp.Equals(">=") && !compareOp.Equals("<="))
        {
            return false;
        }
        if (searchValue.Length == 0)
        {
            return false;
        }
        IntPtr intPtr = Marshal.StringToHGlobalAnsi(indexName);
        sbyte* ptr2 = (sbyte*)(void*)intPtr;
        IntPtr intPtr2 = Marshal.StringToHGlobalAnsi(compareOp);
        sbyte* ptr3 = (sbyte*)(void*)intPtr2;
        IntPtr intPtr3 = Marshal.StringToHGlobalAnsi(searchValue);
        sbyte* ptr4 = (sbyte*)(void*)intPtr3;
        uint result = Module1.DbiSeek(ptr, ptr2, ptr3, ptr4, 0, 0);
        Marshal.FreeHGlobal((IntPtr)(void*)ptr2);
        Marshal.FreeHGlobal((IntPtr)(void*)ptr3);
        Marshal.FreeHGlobal((IntPtr)(void*)ptr4);
        return result == 0;
    }

    private unsafe void CloseDatabase()
    {
        if (m_DbHandle != null)
        {
            Module1.DbiCloseDatabase(m_DbHandle);
        }
        ReleaseHandle();
    }

    [HandleProcessCorruptedStateExceptions]
    protected unsafe virtual void Dispose(bool disposing)
    {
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
        GC.SuppressFinalize(this);
    }
}
