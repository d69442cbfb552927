/*
 * Checks that a note detail written through QDB to a new SQLite file can be read back by its Id,
 * and that an Id never written gives null.
 */
using System;
using System.IO;
using DataModels;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Xunit;

namespace Q.Tests
{
    public class QDBTests
    {
        [Fact]
        public void ARowWrittenThroughQDBIsFoundAgain()
        {
            // As App.config sets it for the program: SQLite.MS on a database file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            // The Guid file name gives each run its own empty database, so no row from an earlier
            // run can meet Id 7 or Id 8.
            DataConnection.AddConfiguration("QDB", "Data Source=" + file, SQLiteTools.GetDataProvider(SQLiteProvider.Microsoft));
            DataConnection.DefaultConfiguration = "QDB";
            QDB.CreateTables();

            using (var db = new QDB())
            {
                db.Insert(new QNoteDetail { Id = 7, Content = "<p>note</p>", UserId = 1 });
                Assert.Equal("<p>note</p>", db.QNoteDetail.Find(7).Content);
                // Only Id 7 was inserted, so this lookup finds no row and must give null rather
                // than throw.
                Assert.Null(db.QNoteDetail.Find(8));

                // Closed explicitly, then disposed by the using.
                db.Close();
            }
        }
    }
}
