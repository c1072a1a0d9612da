using System;
using System.Data;
using System.Data.SqlClient;
using RfidElectronicBoxSystem;

namespace LANDERA.DataBase
{
    /// <summary>
    /// 以行列索引访问第一个结果表的数据集
    /// </summary>
    public class DataWindow : System.Data.DataSet
    {
        /// <summary>
        /// A negative row or column returns null instead of throwing; an index past the end still
        /// throws. Requires at least one result table.
        /// </summary>
        public object this[int row, int column]
        {
            get
            {
                if (row < 0 || column < 0)
                    return null;
                else
                    return Tables[0].Rows[row][column];
            }
        }

        /// <summary>
        /// A negative row returns null; an unknown column name throws.
        /// </summary>
        public object this[int row, string sColumn]
        {
            get
            {
                if (row < 0)
                    return null;
                else
                    return Tables[0].Rows[row][sColumn];
            }
        }

        /// <summary>
        /// Counts rows of the first table only; throws if the query returned no result set.
        /// </summary>
        public int RowCount
        {
            get
            {
                return Tables[0].Rows.Count;
            }
        }
    }

    /// <summary>
    /// Every call builds its own connection from a connection string read once per process in the
    /// static constructor, so later edits to the configuration are not seen until restart.
    /// </summary>
    public static class DbObject
    {
        /// <summary>
        /// database connection string
        /// </summary>
        private static string _ConnectionString;

        /// <summary>
        /// Database connection of the last ExecReader on this thread
        /// </summary>
        [ThreadStatic]
        private static SqlConnection _Conn;

        /// <summary>
        /// Read the database connection string from the system configuration
        /// </summary>
        static DbObject()
        {
            // A thread-static field is set here only for the thread running the static
            // constructor; other threads start with null anyway.
            _Conn = null;
            // Building SystemConfiguration may create and write the config file with defaults; any
            // exception here becomes a TypeInitializationException and leaves DbObject unusable
            // for the rest of the process.
            SystemConfiguration epc = new SystemConfiguration();
            _ConnectionString = epc.DbConnectionString;
        }

        /// <summary>
        /// generate database connection
        /// </summary>
        /// <returns>Returns database connection</returns>
        public static SqlConnection GetConnection()
        {
            SqlConnection connection = new SqlConnection(_ConnectionString);
            return connection;
        }

        /// <summary>
        /// Execute SQL and return the number of rows the operation affected
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <returns>Returns the number of rows the operation affected</returns>
        public static int ExecSql(string sql)
        {
            SqlConnection connection = GetConnection();
            //Create a SqlCommand object with the query string and connection object as arguments
            SqlCommand myCommand = new SqlCommand(sql, connection);
            //Open the database connection
            connection.Open();
            //Execute SQL statement
            int flag;
            try
            {
                // ExecuteNonQuery returns -1 for statements that change no rows, such as a plain
                // SELECT.
                flag = myCommand.ExecuteNonQuery();
            }
            finally
            {
                //Close the database connection
                connection.Close();
            }

            return flag;
        }
        /// <summary>
        /// Execute SQL and return the first value of result set
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <returns>Execute success return the statistical value</returns>
        public static object ExecScalar(string sql)
        {
            SqlConnection connection = GetConnection();
            //Create a SqlCommand object with the query string and connection object as arguments
            SqlCommand myCommand = new SqlCommand(sql, connection);
            //Open the database connection
            connection.Open();
            //Execute SQL statement
            object result;
            try
            {
                // ExecuteScalar returns null when there is no row and DBNull.Value when the first
                // column is NULL, so callers must handle both.
                result = myCommand.ExecuteScalar();
            }
            finally
            {
                //Close the database connection
                connection.Close();
            }

            return result;
        }
        /// <summary>
        /// Execute parameterized SQL and return the first value of result set
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <param name="parameters">SQL parameters</param>
        /// <returns>Execute success return the statistical value</returns>
        public static object ExecScalar(string sql, params SqlParameter[] parameters)
        {
            SqlConnection connection = GetConnection();
            SqlCommand myCommand = new SqlCommand(sql, connection);
            // A null parameter array is accepted and runs the statement without parameters.
            if (parameters != null)
                myCommand.Parameters.AddRange(parameters);
            connection.Open();
            object result;
            try
            {
                result = myCommand.ExecuteScalar();
            }
            finally
            {
                connection.Close();
            }

            return result;
        }
        /// <summary>
        /// Execute SQL and return the record set
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <returns>Execute success to return the record set</returns>
        public static SqlDataReader ExecReader(string sql)
        {
            // _Conn keeps only this thread's latest reader connection so CloseConnection can reach
            // it; a second ExecReader on the same thread before the first is closed replaces the
            // reference, and only its reader can then close the earlier connection.
            _Conn = GetConnection();
            //Create a SqlCommand object with the query string and connection object as arguments
            SqlCommand myCommand = new SqlCommand(sql, _Conn);
            //Open the database connection
            _Conn.Open();
            //Execute SQL statement; closing the reader closes its connection
            try
            {
                // On success the caller owns the reader, and must close it or call CloseConnection
                // on the same thread.
                SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);

                return myReader;
            }
            catch
            {
                // No reader exists to close the connection on failure, so it is closed here before
                // rethrowing.
                _Conn.Close();
                throw;
            }
        }
        /// <summary>
        /// Execute parameterized SQL and return the record set
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <param name="parameters">SQL parameters</param>
        /// <returns>Execute success to return the record set</returns>
        public static SqlDataReader ExecReader(string sql, params SqlParameter[] parameters)
        {
            _Conn = GetConnection();
            SqlCommand myCommand = new SqlCommand(sql, _Conn);
            if (parameters != null)
                myCommand.Parameters.AddRange(parameters);
            _Conn.Open();
            try
            {
                SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);

                return myReader;
            }
            catch
            {
                _Conn.Close();
                throw;
            }
        }

        //way to close database connection
        public static void CloseConnection()
        {
            // Closes only the connection from this thread's latest ExecReader; closing an already
            // closed connection does nothing.
            if (_Conn != null)
                _Conn.Close();
        }

        /// <summary>
        /// Get the data source
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <returns>Execute success return the data source</returns>
        public static DataTable GetDataSource(string sql)
        {
            // connection to DB
            SqlConnection connection = GetConnection();
            //Create a Adapter to get table from server
            SqlDataAdapter adapter = new SqlDataAdapter(sql, connection);
            DataSet ds = new DataSet();
            // Fill opens and closes the connection itself; Tables[0] throws if the statement
            // returned no result set.
            adapter.Fill(ds);
            //Return the first table
            return ds.Tables[0];
        }

        /// <summary>
        /// Get the dataset
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <returns>Execute success to return the data source</returns>
        public static DataWindow GetDataWindow(string sql)
        {
            //Connect to the database
            SqlConnection connection = GetConnection();
            //Create a Adapter to get table from server
            SqlDataAdapter adapter = new SqlDataAdapter(sql, connection);

            DataWindow ds = new DataWindow();
            adapter.Fill(ds);

            return ds;
        }

        /// <summary>
        /// Get the dataset of a parameterized query
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <param name="parameters">SQL parameters</param>
        /// <returns>Execute success to return the data source</returns>
        public static DataWindow GetDataWindow(string sql, params SqlParameter[] parameters)
        {
            SqlConnection connection = GetConnection();
            SqlDataAdapter adapter = new SqlDataAdapter(sql, connection);
            if (parameters != null)
                adapter.SelectCommand.Parameters.AddRange(parameters);

            DataWindow ds = new DataWindow();
            adapter.Fill(ds);

            return ds;
        }

        /// <summary>
        /// Get database system time
        /// </summary>
        /// <returns>Return system time of database server</returns>
        public static DateTime GetDateTime()
        {
            // This is the database server's clock in its local time zone, not this machine's.
            DateTime dateTime = Convert.ToDateTime(DbObject.ExecScalar("Select GetDate()"));
            return dateTime;
        }
    }
}
