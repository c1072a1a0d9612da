/*
 * Checks how Line and Task load their rows by number, how Task numbers a day's tasks and how it
 * lists them. The constructor points settings at this machine before any query. Each test writes
 * its own line numbers through TestData, which first deletes that line's tasks and nodes, so
 * reruns start clean.
 */
using System;
using System.Linq;
using RfidElectronicBoxSystem;
using Xunit;

namespace RfidBaseLibrary.Tests
{
    public class LineTaskTests
    {
        public LineTaskTests()
        {
            TestSettings.PointAtThisMachine();
        }

        [Fact]
        public void Line_ReadsNumberAndNameOfAKnownLine_AndLeavesAnUnknownEmpty()
        {
            TestData.Line("TL-1", "L01", "一号线");

            Line line = new Line("TL-1");
            Assert.Equal("L01", line.LineNo);
            Assert.Equal("一号线", line.LineName);

            // An unknown line still builds: it keeps its system number and its other fields stay
            // null.
            Line unknown = new Line("TL-none");
            Assert.Equal("TL-none", unknown.SysLineNo);
            Assert.Null(unknown.LineNo);
            Assert.Null(unknown.LineName);
        }

        [Fact]
        public void Task_FindsItsLine()
        {
            TestData.Line("TL-2", "L02", "二号线");
            TestData.Task("201001010001", "TL-2", 1);

            Task task = new Task("201001010001");
            Assert.Equal("201001010001", task.TaskNo);
            Assert.Equal("L02", task.LineInfo.LineNo);
            // An unknown task gets a null LineInfo rather than throwing.
            Assert.Null(new Task("201001019999").LineInfo);
        }

        [Fact]
        public void NewTaskNo_StartsADayAt0001_AndFollowsTheDaysHighest()
        {
            TestData.Line("TL-3", "L03", "三号线");
            TestData.Task("201001020001", "TL-3", 1);
            TestData.Task("201001020009", "TL-3", 9);
            TestData.Task("201001030042", "TL-3", 1);

            // The time of day is ignored, and a day with no tasks starts at yyyyMMdd followed by
            // 0001.
            Assert.Equal("199901010001", Task.NewTaskNo(new DateTime(1999, 1, 1, 8, 30, 0)));
            // The day's highest sequence is 0009, even though the day has only two tasks, so the
            // next number is 0010. The 0042 task of 3 January does not count.
            Assert.Equal("201001020010", Task.NewTaskNo(new DateTime(2010, 1, 2, 23, 59, 59)));
        }

        [Fact]
        public void GetAvailableTask_KeepsTheDaysTasksInStates1To4_OnOneLineOrAll()
        {
            TestData.Line("TL-4", "L04", "四号线");
            TestData.Line("TL-5", "L05", "五号线");
            // The test name says states 1 to 4 count: Generate, Complete and Dispatch are
            // expected, while Cancel and Float drop out. The 6 January task belongs to another
            // day.
            TestData.Task("201001050001", "TL-4", (int)TaskState.StateGenerate);
            TestData.Task("201001050002", "TL-4", (int)TaskState.StateComplete);
            TestData.Task("201001050003", "TL-4", (int)TaskState.StateCancel);
            TestData.Task("201001050004", "TL-4", (int)TaskState.StateFloat);
            TestData.Task("201001050005", "TL-5", (int)TaskState.StateDispatch);
            TestData.Task("201001060001", "TL-4", (int)TaskState.StateProgress);

            // With a Line, only that line's tasks come back. The numbers are sorted before
            // comparing because the result's order is not checked.
            var onLine = Task.GetAvailableTask(new DateTime(2010, 1, 5), new Line("TL-4"));
            Assert.Equal(new[] { "201001050001", "201001050002" }, onLine.Select(t => t.TaskNo).OrderBy(n => n));
            Assert.All(onLine, t => Assert.Equal("L04", t.LineInfo.LineNo));

            // A null line returns the day's tasks on every line, each task with its own LineInfo.
            var all = Task.GetAvailableTask(new DateTime(2010, 1, 5), null);
            Assert.Equal(new[] { "201001050001", "201001050002", "201001050005" }, all.Select(t => t.TaskNo).OrderBy(n => n));
            Assert.Equal("L05", all.Single(t => t.TaskNo == "201001050005").LineInfo.LineNo);
        }
    }
}
