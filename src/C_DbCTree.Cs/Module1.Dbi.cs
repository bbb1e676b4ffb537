/*
 * Maps a folder to a database and each c-tree file in it to a table, and hands both out as
 * GCHandle pointers that the other calls turn back into objects. Opening a table reads its column
 * layout (GETDODA) and its index layout (GETIFIL), then allocates a record buffer and one data
 * slot per column. A move or seek on a named index reads one record into the buffer and copies
 * each column's bytes into its slot, where the getters and setters work. MoveNext needs an earlier
 * successful move, and closing a database first closes every table still open in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

// The Dbi layer over c-tree ISAM: a database is a folder, a table one c-tree file in it,
// read a record at a time through one of its indexes.
internal unsafe partial class Module1
{
    /// <summary>
    /// Caps the columns read from GETDODA, so a table with more columns exposes only its first 64.
    /// </summary>
    private const int DbiMaxCols = 64;
    /// <summary>
    /// Type code of integer columns: the Int accessors require it, the string getter refuses it,
    /// and Seek parses the search value with atoi for it.
    /// </summary>
    private const int DbiTypeInt = 1;
    /// <summary>
    /// Returned for an unknown index name, an unknown compare operator, or MoveNext before any
    /// move.
    /// </summary>
    private const uint DbiBadArgument = 1u;

    /// <summary>
    /// Stays false after a failed INTISAM, so the next DbiInit tries again.
    /// </summary>
    private static bool s_IsamStarted;
    /// <summary>
    /// Next free c-tree file number; each table takes one number for itself and one more for each
    /// of its indexes. For tables with 2 and then 1 indexes, the first gets file 1 with keys 2 and
    /// 3, and the second gets file 4 with key 5.
    /// </summary>
    private static short s_NextFileNo = 1;

    // A column as GETDODA describes it.
    [StructLayout(LayoutKind.Sequential)]
    private struct DbiColumn
    {
        public fixed sbyte name[32];
        public int offset;
        public short type;
        public short length;
    }

    private sealed class DbiDatabase
    {
        public string Folder;
        /// <summary>
        /// GCHandle pointers of the tables opened in this database, so that closing the database
        /// can close them.
        /// </summary>
        public List<IntPtr> Tables = new List<IntPtr>();
    }

    private sealed class DbiTable
    {
        public DbiDatabase Database;
        public short FileNo;
        /// <summary>
        /// Key number that MoveNext follows; it stays 0 until a move succeeds.
        /// </summary>
        public short KeyNo;
        public int NrCols;
        public DbiColumn* Cols;
        public ifil* Info;
        /// <summary>
        /// Buffer of Info-&gt;reclen bytes that every move reads a record into.
        /// </summary>
        public byte* Record;
        /// <summary>
        /// One slot per column, filled from Record after each move and changed by the setters.
        /// </summary>
        public DbiFieldData* Data;
    }

    /// <summary>
    /// Turns a table handle back into its object; passing a database handle makes the cast throw.
    /// </summary>
    private static DbiTable DbiTableOf(void* pHandle)
    {
        return (DbiTable)GCHandle.FromIntPtr((IntPtr)pHandle).Target;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool DbiInit()
    {
        if (!s_IsamStarted)
        {
            s_IsamStarted = INTISAM(16, 256, 4) == 0;
        }
        return s_IsamStarted;
    }

    internal static void* DbiOpenDatabase(sbyte* path)
    {
        string folder = new string(path);
        if (!Directory.Exists(folder))
        {
            return null;
        }
        // The handle keeps the object alive until DbiCloseDatabase frees it; a missing folder
        // yields null instead.
        return (void*)GCHandle.ToIntPtr(GCHandle.Alloc(new DbiDatabase { Folder = folder }));
    }

    internal static void DbiCloseDatabase(void* pDatabase)
    {
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)pDatabase);
        // Iterates over a copy because DbiCloseTable removes each table from this list.
        foreach (IntPtr table in ((DbiDatabase)handle.Target).Tables.ToArray())
        {
            DbiCloseTable((void*)table);
        }
        handle.Free();
    }

    internal static void* DbiOpenTable(void* pDatabase, sbyte* tableName)
    {
        DbiDatabase database = (DbiDatabase)GCHandle.FromIntPtr((IntPtr)pDatabase).Target;
        IntPtr file = Marshal.StringToHGlobalAnsi(Path.Combine(database.Folder, new string(tableName)));
        // Opens the file under the next free file number, passing the path to c-tree as ANSI.
        short error = OPNRFIL(s_NextFileNo, (sbyte*)(void*)file, 0);
        Marshal.FreeHGlobal(file);
        if (error != 0)
        {
            return null;
        }
        DbiTable table = new DbiTable { Database = database, FileNo = s_NextFileNo };
        table.Cols = (DbiColumn*)NewArray((uint)(DbiMaxCols * sizeof(DbiColumn)));
        // GETDODA's result is taken as the column count and capped at DbiMaxCols.
        table.NrCols = Math.Min(GETDODA(table.FileNo, DbiMaxCols * sizeof(DbiColumn), table.Cols, 0), DbiMaxCols);
        table.Info = (ifil*)NewArray((uint)sizeof(ifil));
        GETIFIL(table.FileNo, sizeof(ifil), table.Info);
        table.Record = (byte*)NewArray((uint)table.Info->reclen);
        table.Data = (DbiFieldData*)NewArray((uint)(table.NrCols * sizeof(DbiFieldData)));
        for (int i = 0; i < table.NrCols; i++)
        {
            // Each slot starts with its column's type and no data.
            table.Data[i] = new DbiFieldData { type = table.Cols[i].type };
        }
        // Reserves the numbers of this file's indexes, which DbiKeyNo reaches as FileNo + 1 + i.
        s_NextFileNo += (short)(1 + table.Info->nidx);
        IntPtr pHandle = GCHandle.ToIntPtr(GCHandle.Alloc(table));
        database.Tables.Add(pHandle);
        return (void*)pHandle;
    }

    internal static void DbiCloseTable(void* pHandle)
    {
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)pHandle);
        DbiTable table = (DbiTable)handle.Target;
        // Closes the c-tree file first, then frees only the slots that have been given data, then
        // the buffers.
        CLRFIL(table.FileNo);
        for (int i = 0; i < table.NrCols; i++)
        {
            if (table.Data[i].size > 0u)
            {
                delete(table.Data[i].data);
            }
        }
        DeleteArray(table.Data);
        DeleteArray(table.Record);
        DeleteArray(table.Info);
        DeleteArray(table.Cols);
        table.Database.Tables.Remove((IntPtr)pHandle);
        handle.Free();
    }

    internal static uint DbiGetNrCols(void* pHandle)
    {
        return (uint)DbiTableOf(pHandle).NrCols;
    }

    /// <summary>
    /// Matches the GETDODA column names exactly, case included; it returns uint.MaxValue when no
    /// name matches, and DbiField rejects that value as out of range.
    /// </summary>
    internal static uint DbiGetIndexByColName(void* pHandle, sbyte* colName)
    {
        DbiTable table = DbiTableOf(pHandle);
        string name = new string(colName);
        for (int i = 0; i < table.NrCols; i++)
        {
            if (new string(table.Cols[i].name) == name)
            {
                return (uint)i;
            }
        }
        return uint.MaxValue;
    }

    // The key number (c-tree file number) of the named index, or -1.
    private static short DbiKeyNo(DbiTable table, sbyte* indexName)
    {
        string name = new string(indexName);
        for (int i = 0; i < table.Info->nidx; i++)
        {
            // Index names sit in 32-byte slots of keyname and are read up to their terminating
            // zero.
            if (new string(table.Info->keyname + i * 32) == name)
            {
                return (short)(table.FileNo + 1 + i);
            }
        }
        return -1;
    }

    // After a move on keyNo: on success it becomes the index that MoveNext follows, and each
    // column's data is filled from the record.
    private static uint DbiMoved(DbiTable table, short keyNo, short error)
    {
        if (error != 0)
        {
            return (uint)error;
        }
        // Set only on success, so after a failed move or seek MoveNext stays on the index of the
        // last good one.
        table.KeyNo = keyNo;
        for (int i = 0; i < table.NrCols; i++)
        {
            DbiColumn* column = table.Cols + i;
            // Each column's value is the length bytes at its offset in the record.
            AllocData(table.Data + i, (uint)column->length);
            Buffer.MemoryCopy(table.Record + column->offset, table.Data[i].data, column->length, column->length);
            table.Data[i].length = (uint)column->length;
        }
        return 0u;
    }

    internal static uint DbiMoveFirst(void* pHandle, sbyte* indexName)
    {
        DbiTable table = DbiTableOf(pHandle);
        short keyNo = DbiKeyNo(table, indexName);
        if (keyNo < 0)
        {
            return DbiBadArgument;
        }
        return DbiMoved(table, keyNo, FRSREC(keyNo, table.Record));
    }

    internal static uint DbiMoveNext(void* pHandle)
    {
        DbiTable table = DbiTableOf(pHandle);
        // Before any successful move there is no index to follow.
        if (table.KeyNo == 0)
        {
            return DbiBadArgument;
        }
        return DbiMoved(table, table.KeyNo, NXTREC(table.KeyNo, table.Record));
    }

    internal static uint DbiSeek(void* pHandle, sbyte* indexName, sbyte* compareOp, sbyte* searchValue, int arg4, int arg5)
    {
        DbiTable table = DbiTableOf(pHandle);
        short keyNo = DbiKeyNo(table, indexName);
        if (keyNo < 0)
        {
            return DbiBadArgument;
        }
        // keyNo - FileNo - 1 is the index's position, and keyfield gives that index's column: file
        // 1 with key 3 is index 1.
        DbiColumn* column = table.Cols + table.Info->keyfield[keyNo - table.FileNo - 1];
        byte* key = stackalloc byte[column->length];
        // An int key is the binary value of the text, so "3" becomes 3; any other key is the
        // text's bytes, cut at the column length.
        if (column->type == DbiTypeInt)
        {
            *(int*)key = atoi(searchValue);
        }
        else
        {
            for (int i = 0; i < column->length && searchValue[i] != 0; i++)
            {
                key[i] = (byte)searchValue[i];
            }
        }
        // The operator picks the c-tree call: = finds an exact key, > and >= the first key above
        // or at the value, < and <= the last key below or at it. Any other operator fails without
        // moving.
        switch (new string(compareOp))
        {
            case "=": return DbiMoved(table, keyNo, EQLREC(keyNo, key, table.Record));
            case ">": return DbiMoved(table, keyNo, GTREC(keyNo, key, table.Record));
            case ">=": return DbiMoved(table, keyNo, GTEREC(keyNo, key, table.Record));
            case "<": return DbiMoved(table, keyNo, LTREC(keyNo, key, table.Record));
            case "<=": return DbiMoved(table, keyNo, LTEREC(keyNo, key, table.Record));
            default: return DbiBadArgument;
        }
    }

    // The column's data when idx names a column, else null.
    private static DbiFieldData* DbiField(void* pHandle, uint idx)
    {
        DbiTable table = DbiTableOf(pHandle);
        // The unsigned compare also rejects the uint.MaxValue that DbiGetIndexByColName returns
        // for an unknown name.
        return idx < (uint)table.NrCols ? table.Data + idx : null;
    }

    internal static int DbiGetColValueIntIdx(void* pHandle, uint idx)
    {
        DbiFieldData* field = DbiField(pHandle, idx);
        // Returns -1 when the column is missing, is not an int column, or has no data yet.
        if (field == null || field->type != DbiTypeInt || field->size == 0u)
        {
            return -1;
        }
        return *(int*)field->data;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool DbiGetColValueStrIdx(sbyte* pDest, uint lenDest, void* pHandle, uint idx)
    {
        DbiFieldData* field = DbiField(pHandle, idx);
        if (field == null || field->type == DbiTypeInt || field->size == 0u || lenDest == 0u)
        {
            return false;
        }
        sbyte* source = (sbyte*)field->data;
        uint n = 0;
        // Stops at the column length, at a zero byte, or one short of lenDest so the terminator
        // fits: with lenDest 4, "Carol" comes out as "Car".
        for (; n < field->length && n + 1 < lenDest && source[n] != 0; n++)
        {
            pDest[n] = source[n];
        }
        pDest[n] = 0;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool DbiGetColValueArbIdx(sbyte* pDest, uint* pLenDest, void* pHandle, uint idx)
    {
        DbiFieldData* field = DbiField(pHandle, idx);
        // *pLenDest is the buffer's capacity going in and the number of bytes copied coming out; a
        // buffer shorter than the column fails and leaves it unchanged.
        if (field == null || field->size == 0u || *pLenDest < field->length)
        {
            return false;
        }
        Buffer.MemoryCopy(field->data, pDest, *pLenDest, field->length);
        *pLenDest = field->length;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool DbiSetColValueIntIdx(void* pHandle, uint idx, int Data)
    {
        DbiFieldData* field = DbiField(pHandle, idx);
        if (field == null || field->type != DbiTypeInt)
        {
            return false;
        }
        // Changes only the slot, not Record, so the next move overwrites it.
        AllocData(field, 4u);
        *(int*)field->data = Data;
        field->length = 4u;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool DbiSetColValueArbIdx(sbyte* pSrc, uint len, void* pHandle, uint idx)
    {
        DbiFieldData* field = DbiField(pHandle, idx);
        // An int column takes exactly 4 bytes, and an empty value is refused.
        if (field == null || len == 0u || (field->type == DbiTypeInt && len != 4u))
        {
            return false;
        }
        AllocData(field, len);
        Buffer.MemoryCopy(pSrc, field->data, len, len);
        field->length = len;
        return true;
    }
}
