/*
 * Runs CTreeDotNet against the persons table in the data folder beside the test binaries, which
 * holds ids 1 to 4 for Alice, Bob, Carol and Dave, with the indexes by_id and by_name. Each test
 * opens the table in the constructor and disposes the wrapper afterwards.
 */
using System;
using System.IO;
using Xunit;

public class CTreeDotNetTests : IDisposable
{
    private readonly CTreeDotNet db = new CTreeDotNet(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
    private readonly IntPtr persons;

    public CTreeDotNetTests()
    {
        persons = db.OpenTable("persons");
    }

    public void Dispose()
    {
        db.Dispose();
    }

    [Fact]
    public void OpenTableDescribesItsColumns()
    {
        Assert.NotEqual(IntPtr.Zero, persons);
        Assert.Equal(3, db.GetColumnCount(persons));
        Assert.Equal(1, db.GetIndexByColumnName(persons, "name"));
        // A name that no column has gives -1.
        Assert.Equal(-1, db.GetIndexByColumnName(persons, "salary"));
    }

    [Fact]
    public void MoveFirstAndNextWalkAnIndexInKeyOrder()
    {
        string rows = "";
        for (bool more = db.MoveFirst(persons, "by_id"); more; more = db.MoveNext(persons))
        {
            // Reads the id from column 0 and the name from column 1 of each row.
            rows += db.GetIntColumnValue(persons, 0) + " " + db.GetStringColumnValue(persons, 1, 12) + ";";
        }
        Assert.Equal("1 Alice;2 Bob;3 Carol;4 Dave;", rows);
        // by_city is not an index of persons, so MoveFirst fails.
        Assert.False(db.MoveFirst(persons, "by_city"));
    }

    [Theory]
    [InlineData("=", "3", 3)]
    [InlineData(">", "2", 3)]
    [InlineData(">=", "2", 2)]
    [InlineData("<", "3", 2)]
    [InlineData("<=", "3", 3)]
    [InlineData("=", "9", -1)]
    [InlineData("!=", "3", -1)]
    public void MoveSeekFindsTheRowTheOperatorAsksFor(string op, string value, int id)
    {
        // > 2 lands on 3 and < 3 lands on 2; = 9 finds nothing, and != is not a supported
        // operator.
        Assert.Equal(id != -1, db.MoveSeek(persons, "by_id", op, value));
        if (id != -1)
        {
            Assert.Equal(id, db.GetIntColumnValue(persons, 0));
        }
    }

    [Fact]
    public void MoveNextFollowsTheIndexOfASeek()
    {
        // "Bo" sorts before "Bob", so >= stops on Bob, and MoveNext then follows by_name to Carol.
        Assert.True(db.MoveSeek(persons, "by_name", ">=", "Bo"));
        Assert.Equal("Bob", db.GetStringColumnValue(persons, 1, 12));
        Assert.True(db.MoveNext(persons));
        Assert.Equal("Carol", db.GetStringColumnValue(persons, 1, 12));
    }

    [Fact]
    public void MissingDatabaseOrTableIsRefused()
    {
        Assert.Throws<SystemException>(() => new CTreeDotNet(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "no-such-folder")));
        Assert.Equal(IntPtr.Zero, db.OpenTable("no_such_table"));
    }
}
