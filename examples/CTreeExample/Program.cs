/*
 * Reads one table through a single CTreeDotNet handle: column positions are looked up by name
 * once, a MoveFirst/MoveNext loop prints every row in index order, and a seek then reads one
 * matching row.
 */
using System;
using System.IO;

// Opens the database folder db/, walks the table "articles" by its number index and seeks one key.
public static class Program
{
    public static void Main()
    {
        using (CTreeDotNet db = new CTreeDotNet(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db")))
        {
            IntPtr articles = db.OpenTable("articles");
            int number = db.GetIndexByColumnName(articles, "number");
            int name = db.GetIndexByColumnName(articles, "name");
            Console.WriteLine("articles: {0} columns, by_number:", db.GetColumnCount(articles));
            // The loop stops as soon as a move returns false, so an empty table prints only the
            // header line.
            for (bool more = db.MoveFirst(articles, "by_number"); more; more = db.MoveNext(articles))
            {
                Console.WriteLine("  {0} {1}", db.GetIntColumnValue(articles, number), db.GetStringColumnValue(articles, name, 20));
            }
            // The number is printed only when the seek reports a match.
            if (db.MoveSeek(articles, "by_name", "=", "Keypad"))
            {
                Console.WriteLine("seek by_name = Keypad: {0}", db.GetIntColumnValue(articles, number));
            }
            // The table handle is closed while db is still open, before the using block disposes
            // db.
            db.CloseTable(articles);
        }
    }
}
