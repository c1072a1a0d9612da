/*
 * Checks how RfidInfo.DbGetBoxCompareInfo gathers a task's scanned boxes and handover-list boxes
 * per node and art type, and how BoxCompareInfo lays them out as a table. xUnit builds a fresh
 * instance for each test, so the constructor rewrites line TL-B, its art types and task
 * 201002010001 every time. TestData.Line first deletes the line's earlier tasks, boxes and nodes,
 * so a rerun starts from the same rows. Boxes and Find reduce a result to one string or one entry
 * that the asserts compare.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RfidElectronicBoxSystem;
using Xunit;

namespace RfidBaseLibrary.Tests
{
    public class BoxCompareTests
    {
        private readonly Task task;

        /// <summary>
        /// Line TL-B with nodes TB-1, TB-2 and TB-3 (no boxes); task 201002010001.
        /// TB-1 type B1: scanned A04 A01 A02, on the list A01 A03 A04; TB-1 type B2: D01 on the list only;
        /// TB-2 type B2: C01 scanned only.
        /// </summary>
        public BoxCompareTests()
        {
            // This must come first: it points the configuration at the database on this machine
            // before any TestData call reaches DbObject.
            TestSettings.PointAtThisMachine();
            TestData.Line("TL-B", "LB", "比对线", "TB-1", "TB-2", "TB-3");
            TestData.ArtType("B1", "款箱");
            TestData.ArtType("B2", "票据箱");
            // TestData.Line has just deleted this line's earlier tasks and task boxes, so
            // inserting the same task number again does not meet an old row.
            TestData.Task("201002010001", "TL-B", 3);
            // Type 0 is scanned and 1 is on the handover list. The numbers fill c_artno1 onwards
            // in the order given, so A04 is stored before A01 and any sorting seen below is the
            // library's.
            TestData.Boxes("201002010001", 0, "TB-1", "B1", "A04", "A01", "A02");
            TestData.Boxes("201002010001", 1, "TB-1", "B1", "A01", "A03", "A04");
            TestData.Boxes("201002010001", 1, "TB-1", "B2", "D01");
            TestData.Boxes("201002010001", 0, "TB-2", "B2", "C01");
            task = new Task("201002010001");
        }

        private static string Boxes(StructBoxInfo info)
        {
            // Renders each box as number:state with the state's integer value, e.g. "A01:0", so
            // one string checks both the order and the states.
            return string.Join(" ", info.BoxNoState.Select(b => b.BoxNo + ":" + (int)b.State));
        }

        private static StructBoxInfo Find(BoxCompareInfo info, string nodeNo, string artTypeNo)
        {
            // Single throws if the node and type pair is missing or repeated, so each lookup also
            // asserts that the pair appears exactly once.
            return info.Info.Single(i => i.NodeInfo.NodeNo == nodeNo && i.ArtTypeNo == artTypeNo);
        }

        [Fact]
        public void DisplayScanAndDisplayExchg_ReturnTheirList()
        {
            // "%" selects every node and false leaves out nodes without boxes, so only the two
            // pairs with scanned boxes come back: TB-1/B1 and TB-2/B2.
            BoxCompareInfo scan = RfidInfo.DbGetBoxCompareInfo(task, "%", false, BoxInfoDisplay.DisplayScan, BoxNoStateSort.SortBoxNo);
            Assert.Equal(2, scan.Info.Count);
            StructBoxInfo scanned = Find(scan, "TB-1", "B1");
            // The boxes were scanned as A04 A01 A02 but come back sorted by number. Outside
            // DisplayCompare every box carries state -1.
            Assert.Equal("A01:-1 A02:-1 A04:-1", Boxes(scanned));
            Assert.Equal(3, scanned.BoxNum);
            Assert.Equal("Node TB-1", scanned.NodeInfo.NodeName);
            Assert.Equal("LB", scanned.LineInfo.LineNo);

            // The list side also has two pairs, TB-1/B1 and TB-1/B2, because TB-2 has nothing
            // listed.
            BoxCompareInfo exchg = RfidInfo.DbGetBoxCompareInfo(task, "%", false, BoxInfoDisplay.DisplayExchg, BoxNoStateSort.SortBoxNo);
            Assert.Equal(2, exchg.Info.Count);
            Assert.Equal("A01:-1 A03:-1 A04:-1", Boxes(Find(exchg, "TB-1", "B1")));
            Assert.Equal("D01:-1", Boxes(Find(exchg, "TB-1", "B2")));

            // A node number in place of "%" narrows the result to that node.
            BoxCompareInfo oneNode = RfidInfo.DbGetBoxCompareInfo(task, "TB-2", false, BoxInfoDisplay.DisplayScan, BoxNoStateSort.SortBoxNo);
            Assert.Equal("C01:-1", Boxes(oneNode.Info.Single()));
        }

        [Fact]
        public void DisplayCompare_MergesPerNodeAndType_SortedByNumberOrByState()
        {
            // Merging gives three pairs: TB-1/B1 from both sides, TB-1/B2 from the list only and
            // TB-2/B2 from the scan only.
            BoxCompareInfo byNumber = RfidInfo.DbGetBoxCompareInfo(task, "%", false, BoxInfoDisplay.DisplayCompare, BoxNoStateSort.SortBoxNo);
            Assert.Equal(3, byNumber.Info.Count);
            // 0 ResultAccord, 1 ResultNotExchg (scanned, not on the list), 2 ResultNotScan (on the list, not scanned)
            Assert.Equal("A01:0 A02:1 A03:2 A04:0", Boxes(Find(byNumber, "TB-1", "B1")));
            // BoxNum counts the union: scanned A01 A02 A04 plus listed A01 A03 A04 give four
            // distinct boxes, not six.
            Assert.Equal(4, Find(byNumber, "TB-1", "B1").BoxNum);
            Assert.Equal("D01:2", Boxes(Find(byNumber, "TB-1", "B2")));
            Assert.Equal("C01:1", Boxes(Find(byNumber, "TB-2", "B2")));

            BoxCompareInfo byState = RfidInfo.DbGetBoxCompareInfo(task, "%", false, BoxInfoDisplay.DisplayCompare, BoxNoStateSort.SortBoxState);
            // Sorting by state puts the two accord boxes first, keeping A01 before A04, then A02
            // (state 1), then A03 (state 2).
            Assert.Equal("A01:0 A04:0 A02:1 A03:2", Boxes(Find(byState, "TB-1", "B1")));
        }

        [Fact]
        public void ShowAllNodes_AddsTheLinesNodesWithoutBoxes()
        {
            // True adds TB-3, the line's node with no boxes, as a fourth entry.
            BoxCompareInfo info = RfidInfo.DbGetBoxCompareInfo(task, "%", true, BoxInfoDisplay.DisplayCompare, BoxNoStateSort.SortBoxNo);
            Assert.Equal(4, info.Info.Count);
            StructBoxInfo empty = info.Info.Single(i => i.NodeInfo.NodeNo == "TB-3");
            Assert.Equal("Node TB-3", empty.NodeInfo.NodeName);
            Assert.Equal(0, empty.BoxNum);

            // With a node number, only that node is kept, even when it has no boxes.
            BoxCompareInfo oneNode = RfidInfo.DbGetBoxCompareInfo(task, "TB-3", true, BoxInfoDisplay.DisplayCompare, BoxNoStateSort.SortBoxNo);
            Assert.Equal("TB-3", oneNode.Info.Single().NodeInfo.NodeNo);
        }

        [Fact]
        public void GetCompareInfoDataTable_RunsANodesBoxesOverRowsOfMaxPerRow()
        {
            BoxCompareInfo info = RfidInfo.DbGetBoxCompareInfo(task, "%", true, BoxInfoDisplay.DisplayCompare, BoxNoStateSort.SortBoxNo);
            // Three boxes per row: TB-1/B1's four boxes need two rows, A01 A02 A03 and then A04
            // with its other two box cells DBNull.
            DataTable table = info.GetCompareInfoDataTable(3);

            Assert.Equal(new[] { "网点号", "网点名称", "类型", "箱数", "箱号1", "箱号2", "箱号3" },
                table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            List<DataRow> b1 = table.Rows.Cast<DataRow>().Where(r => "款箱".Equals(r["类型"])).ToList();
            Assert.Equal(2, b1.Count);
            // Every row of a pair repeats the pair's total count, and the count is stored as the
            // string "4", not as a number.
            Assert.All(b1, r => Assert.Equal("4", r["箱数"]));
            Assert.Equal("A01", ((StructBoxNoState)b1[0]["箱号1"]).BoxNo);
            Assert.Equal(BoxCompareResult.ResultNotScan, ((StructBoxNoState)b1[0]["箱号3"]).State);
            Assert.Equal("A04", ((StructBoxNoState)b1[1]["箱号1"]).BoxNo);
            Assert.Equal(DBNull.Value, b1[1]["箱号2"]);
            // TB-1/B2 and TB-2/B2 have one box each, so each fits in one row.
            Assert.Equal(2, table.Rows.Cast<DataRow>().Count(r => "票据箱".Equals(r["类型"])));
            DataRow empty = table.Rows.Cast<DataRow>().Single(r => "TB-3".Equals(r["网点号"]));
            Assert.Equal("Node TB-3", empty["网点名称"]);
            Assert.Equal(DBNull.Value, empty["类型"]);
            // The table has two rows for B1, one for each B2 pair and one for the boxless TB-3,
            // five in all.
            Assert.Equal(5, table.Rows.Count);

            // A request for 25 boxes per row is capped at RfidInfo.MAX_BOXNUM box columns. Zero
            // throws exactly Exception, which is the only type Assert.Throws<Exception> accepts.
            Assert.Equal(4 + RfidInfo.MAX_BOXNUM, info.GetCompareInfoDataTable(25).Columns.Count);
            Assert.Throws<Exception>(() => info.GetCompareInfoDataTable(0));
        }
    }
}
