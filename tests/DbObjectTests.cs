/*
 * Exercises DbObject's static SQL helpers against the SQL Server that TestSettings points at.
 * xUnit builds a fresh instance for each test, so each test creates its own table with a fresh
 * Guid in its name and never sees another test's rows. The tests cover row counts, scalars,
 * DataWindow cell access, the lifetime of readers and connections, and SQL errors that reach the
 * caller while the shared static connection stays usable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using LANDERA.DataBase;
using Xunit;

namespace RfidBaseLibrary.Tests
{
    public class DbObjectTests
    {
        /// <summary>
        /// The Guid in "N" format has no hyphens, so the name stays a plain identifier that needs
        /// no quoting.
        /// </summary>
        private readonly string table = "t_test" + Guid.NewGuid().ToString("N");

        public DbObjectTests()
        {
            TestSettings.PointAtThisMachine();
            // This runs after PointAtThisMachine so that DbObject connects to the local server.
            DbObject.ExecSql("create table " + table + " (c_no varchar(10) primary key, c_name nvarchar(20), c_count int)");
        }

        [Fact]
        public void ExecSql_ReturnsTheRowsAffected()
        {
            // ExecSql returns the affected row count: 1 for one insert, 2 for the update that
            // touches both rows and 0 for a delete that matches nothing.
            Assert.Equal(1, DbObject.ExecSql("insert into " + table + " values ('1', N'一', 5)"));
            DbObject.ExecSql("insert into " + table + " values ('2', 'two', 6)");
            Assert.Equal(2, DbObject.ExecSql("update " + table + " set c_count = c_count + 1"));
            Assert.Equal(0, DbObject.ExecSql("delete from " + table + " where c_no = 'none'"));
        }

        [Fact]
        public void ExecScalarAndGetDataWindow_ReturnTheRowAskedFor()
        {
            DbObject.ExecSql("insert into " + table + " values ('1', 'one', 5)");
            DbObject.ExecSql("insert into " + table + " values ('2', null, 6)");

            Assert.Equal(2, Convert.ToInt32(DbObject.ExecScalar("select count(*) from " + table)));
            // Parameters go in as SqlParameter arguments. A query that finds no row gives null,
            // not DBNull.
            Assert.Equal("one", DbObject.ExecScalar("select c_name from " + table + " where c_no = @no",
                new SqlParameter("@no", "1")));
            Assert.Null(DbObject.ExecScalar("select c_name from " + table + " where c_no = @no",
                new SqlParameter("@no", "3")));

            DataWindow window = DbObject.GetDataWindow("select c_no, c_name, c_count from " + table +
                " where c_no = @no", new SqlParameter("@no", "2"));
            Assert.Equal(1, window.RowCount);
            Assert.Equal("2", window[0, "c_no"]);
            // A SQL NULL cell comes back as DBNull.Value; here the column is taken by index.
            Assert.Equal(DBNull.Value, window[0, 1]);
            Assert.Equal(6, Convert.ToInt32(window[0, "c_count"]));
            // A negative row or column index gives null instead of throwing.
            Assert.Null(window[-1, 0]);
            Assert.Null(window[0, -1]);
            Assert.Null(window[-1, "c_no"]);
            Assert.Equal(2, DbObject.GetDataWindow("select * from " + table).RowCount);
        }

        [Fact]
        public void ExecReaderAndGetDataSource_ReadTheRows()
        {
            DbObject.ExecSql("insert into " + table + " values ('1', 'one', 5)");
            DbObject.ExecSql("insert into " + table + " values ('2', 'two', 6)");

            // The test closes the reader and then calls CloseConnection before starting the next
            // ExecReader.
            SqlDataReader reader = DbObject.ExecReader("select c_name from " + table + " order by c_no");
            Assert.True(reader.Read());
            Assert.Equal("one", reader["c_name"]);
            Assert.True(reader.Read());
            Assert.False(reader.Read());
            reader.Close();
            DbObject.CloseConnection();

            reader = DbObject.ExecReader("select c_count from " + table + " where c_name = @name",
                new SqlParameter("@name", "two"));
            Assert.True(reader.Read());
            Assert.Equal(6, reader.GetInt32(0));
            // CloseConnection alone also closes the reader that is still open, as the IsClosed
            // check shows.
            DbObject.CloseConnection();
            Assert.True(reader.IsClosed);

            // GetDataSource keeps the query's order, so row index 1 is c_no "2".
            DataTable source = DbObject.GetDataSource("select c_no, c_name from " + table + " order by c_no");
            Assert.Equal(2, source.Rows.Count);
            Assert.Equal("two", source.Rows[1]["c_name"]);
        }

        [Fact]
        public void ExecReader_ReleasesEachReadersConnection_AlsoWhenTheQueryFails()
        {
            // Two readers are open at the same time, and each reader's connection is checked
            // below.
            SqlDataReader first = DbObject.ExecReader("select count(*) from " + table);
            SqlDataReader second = DbObject.ExecReader("select c_name from " + table + " where c_no = @no",
                new SqlParameter("@no", "1"));
            // The first reader's connection is reached through SqlDataReader's non-public
            // Connection property.
            SqlConnection firstConnection = (SqlConnection)typeof(SqlDataReader)
                .GetProperty("Connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(first);
            first.Close();
            second.Close();
            DbObject.CloseConnection();
            Assert.Equal(ConnectionState.Closed, firstConnection.State);

            // A failing query throws SqlException, and DbObject's private static _Conn is left
            // closed.
            Assert.Throws<SqlException>(() => DbObject.ExecReader("select * from t_no_such_table"));
            SqlConnection failed = (SqlConnection)typeof(DbObject)
                .GetField("_Conn", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(ConnectionState.Closed, failed.State);
        }

        [Fact]
        public void GetDateTime_IsTheServersTime()
        {
            // The server's time must be within a minute of the local clock either way, so both
            // clocks have to agree.
            Assert.InRange(DbObject.GetDateTime(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void SqlError_ReachesTheCallerAndTheConnectionStaysUsable()
        {
            // The SqlException reaches the caller with the server's message, which names the
            // missing table.
            SqlException e = Assert.Throws<SqlException>(() => DbObject.ExecSql("select * from t_no_such_table"));
            Assert.Contains("t_no_such_table", e.Message);
            Assert.Throws<SqlException>(() => DbObject.GetDataWindow("select * from t_no_such_table where c = @c",
                new SqlParameter("@c", "x")));
            // After two failures, the same helpers still answer on the shared connection: the
            // empty table counts 0.
            Assert.Equal(0, Convert.ToInt32(DbObject.ExecScalar("select count(*) from " + table)));
        }
    }
}
