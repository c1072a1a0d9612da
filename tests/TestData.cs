using System.Linq;
using System.Data.SqlClient;
using LANDERA.DataBase;

namespace RfidBaseLibrary.Tests
{
    /// <summary>
    /// Rows of the schema in src/db_rfid.sql, written with parameters; a line's earlier rows go first,
    /// so that the tests run again on the same database.
    /// </summary>
    internal static class TestData
    {
        public static void Exec(string sql, params string[] values)
        {
            DbObject.ExecScalar(sql, values.Select((v, i) => new SqlParameter("@p" + i, v)).ToArray());
        }

        /// <summary>
        /// A line (c_syslineno, c_lineno, c_linename) with its nodes, named "Node " + number.
        /// </summary>
        public static void Line(string sysLineNo, string lineNo, string lineName, params string[] nodeNos)
        {
            Exec("delete from t_taskbox where c_taskno in (select c_taskno from t_task where c_lineno = @p0)", sysLineNo);
            Exec("delete from t_task where c_lineno = @p0", sysLineNo);
            Exec("delete from t_node where c_syslineno = @p0", sysLineNo);
            Exec("delete from t_line where c_syslineno = @p0", sysLineNo);
            Exec("insert into t_line (c_syslineno, c_lineno, c_linename, c_ofbranch, c_state) values (@p0, @p1, @p2, '01', 1)",
                sysLineNo, lineNo, lineName);
            foreach (string nodeNo in nodeNos)
                Exec("insert into t_node (c_nodeno, c_nodename, c_syslineno) values (@p0, @p1, @p2)", nodeNo, "Node " + nodeNo, sysLineNo);
        }

        public static void Task(string taskNo, string sysLineNo, int state)
        {
            Exec("insert into t_task (c_taskno, c_lineno, c_state) values (@p0, @p1, @p2)", taskNo, sysLineNo, state.ToString());
        }

        public static void ArtType(string artTypeNo, string name)
        {
            Exec("delete from t_arttype where c_arttypeno = @p0", artTypeNo);
            Exec("insert into t_arttype (c_arttypeno, c_arttypename) values (@p0, @p1)", artTypeNo, name);
        }

        /// <summary>
        /// The boxes of a task at a node: type 0 scanned, 1 on the handover list.
        /// </summary>
        public static void Boxes(string taskNo, int type, string nodeNo, string artTypeNo, params string[] boxNos)
        {
            string columns = string.Concat(boxNos.Select((b, i) => ", c_artno" + (i + 1)));
            string values = string.Concat(boxNos.Select((b, i) => ", @p" + (i + 5)));
            Exec("insert into t_taskbox (c_taskno, c_type, c_nodeno, c_arttypeno, c_number" + columns +
                ") values (@p0, @p1, @p2, @p3, @p4" + values + ")",
                new[] { taskNo, type.ToString(), nodeNo, artTypeNo, boxNos.Length.ToString() }.Concat(boxNos).ToArray());
        }
    }
}
