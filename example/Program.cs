/*
 * For the date given as yyyy-MM-dd in the first argument, prints the stored settings, the machine
 * code, the database server's time and the next task number. It then prints each task of that day
 * on any line with its box comparison. Each comparison is laid out as a table of config.BoxNum
 * boxes per row, and each row is printed as its four leading columns followed by each box's number
 * and state.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using LANDERA.DataBase;
using RfidElectronicBoxSystem;

namespace RfidExample
{
    /// <summary>
    /// Runs the library's jobs the way a calling program does: dotnet run --project example -- yyyy-MM-dd
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Gives the colour as decimal "R,G,B", the same form the settings store colours in
        /// (173,255,47 for GreenYellow).
        /// </summary>
        private static string Rgb(Color color)
        {
            return color.R + "," + color.G + "," + color.B;
        }

        private static void Main(string[] args)
        {
            // If no argument is given this throws IndexOutOfRangeException, and any form other
            // than yyyy-MM-dd throws FormatException, before anything is read.
            DateTime date = DateTime.ParseExact(args[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);

            SystemConfiguration config = new SystemConfiguration();
            Console.WriteLine("Database: {0} / {1}", config.DataBase.IP, config.DataBase.databasename);
            Console.WriteLine("Colours: accord {0}, not on the list {1}, not scanned {2}; boxes per row: {3}",
                Rgb(config.ColorAccord), Rgb(config.ColorNotExchg), Rgb(config.ColorNotScan), config.BoxNum);
            Console.WriteLine("Machine code: " + UniqueCode.UniqueCode.GetUniqueCode());
            Console.WriteLine("Server time: " + DbObject.GetDateTime());
            Console.WriteLine("Next task number of {0}: {1}", args[0], Task.NewTaskNo(date));

            // A null line takes the day's tasks of every line.
            var tasks = Task.GetAvailableTask(date, null);
            if (tasks.Count == 0)
                Console.WriteLine("No tasks on " + args[0]);
            foreach (Task task in tasks)
            {
                Console.WriteLine("Task {0}, line {1} {2}", task.TaskNo, task.LineInfo.LineNo, task.LineInfo.LineName);
                // DisplayCompare merges scanned and listed boxes, true adds the line's nodes
                // without boxes, and SortBoxState puts the accord boxes first.
                BoxCompareInfo info = RfidInfo.DbGetBoxCompareInfo(task, datas.bankno, true,
                    BoxInfoDisplay.DisplayCompare, BoxNoStateSort.SortBoxState);
                DataTable table = info.GetCompareInfoDataTable(config.BoxNum);
                foreach (DataRow row in table.Rows)
                {
                    Console.Write("  {0} {1} {2} {3}:", row["网点号"], row["网点名称"], row["类型"], row["箱数"]);
                    // From index 4 on, the columns hold boxes. Cells past a node's last box are
                    // DBNull and fail the type test, so they print nothing.
                    for (int i = 4; i < table.Columns.Count; i++)
                        if (row[i] is StructBoxNoState box)
                            Console.Write(" {0} {1}", box.BoxNo, box.State);
                    Console.WriteLine();
                }
            }
        }
    }
}
