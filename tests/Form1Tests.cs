/*
 * xUnit tests that drive Form1 through its static CSV helpers and, by reflection, through its
 * private fields and menu items. Each test gets a fresh Form1 and a random temp directory. Csv
 * writes lines into that directory, Load reads them back through ReadCsvToDataTable with the
 * header flag set, and Get, Set and Click reach non-public members by name. Dispose clicks
 * ClearAll before disposing the form, so tables left in Form1's static fields never reach the next
 * test. Results are compared as column-name arrays and rows joined with commas.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

// Form1 keeps its tables in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnalyzeMemory.Tests
{
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Static and instance flags are combined so one lookup finds a field however Form1
        /// declares it; GetValue and SetValue ignore the form argument for static fields.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Form1 form = new Form1();

        public Form1Tests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Resets the shared tables before the form goes away; without it a later test could
            // start with File1Table or ResultTable from this one.
            Click("clearAllToolStripMenuItem");
            form.Dispose();
            Directory.Delete(dir, true);
        }

        private string Csv(string name, params string[] lines)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        private DataTable Load(string name, params string[] lines)
        {
            return Form1.ReadCsvToDataTable(Csv(name, lines), true);
        }

        private T Get<T>(string field)
        {
            // GetField returns null for an unknown name, so a misspelled field fails here with a
            // NullReferenceException rather than an assertion.
            return (T)typeof(Form1).GetField(field, Hidden).GetValue(form);
        }

        private void Set(string field, object value)
        {
            typeof(Form1).GetField(field, Hidden).SetValue(form, value);
        }

        private void Click(string menuItem)
        {
            Get<ToolStripMenuItem>(menuItem).PerformClick();
        }

        private DataGridView Grid
        {
            get { return Get<DataGridView>("dgvResult"); }
        }

        private static string[] Columns(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }

        private static string[] Rows(DataTable table)
        {
            // string.Join writes a null item as an empty string and DBNull prints as empty, so a
            // blank cell shows as two adjacent commas, as in "1,,100".
            return table.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)).ToArray();
        }

        private DataTable MemoryInfo()
        {
            return Load("MemoryInfo_1.csv", "Index,Time,Size",
                "1,100,1048576", "1,100,1048576", "1,200,1048576", "2,100,1048576");
        }

        private DataTable IndexFile(params string[] rows)
        {
            return Load("index.csv", new[] { "Index,FileLine" }.Concat(rows).ToArray());
        }

        #region File > Add > MemoryInfo(CSV)

        [Fact]
        public void MemoryInfoIsTotalledPerIndexAndTime()
        {
            var table = MemoryInfo();

            Assert.Equal(new[] { "Index", "Time", "Count", "Size", "MB", "%" }, Columns(table));
            // Worked totals: the two 1,100 rows collapse into Count 2 and Size 2097152 (2 MB),
            // which is 50% of the 4194304 bytes across all four rows; each single row is 25%.
            Assert.Equal(new[] { "1,100,2,2097152,2,50", "1,200,1,1048576,1,25", "2,100,1,1048576,1,25" }, Rows(table));
        }

        [Fact]
        public void OtherFilesKeepRawRowsOfKnownColumnsAndMissingFileGivesNull()
        {
            // Header names keep their case and the unmatched Note column is dropped, while the
            // duplicate 1,100 rows stay separate instead of being totalled.
            var table = Load("snapshot.csv", "index,TIME,Size,Note", "1,100,5", "1,100,7");

            Assert.Equal(new[] { "index", "TIME", "Size" }, Columns(table));
            Assert.Equal(new[] { "1,100,5", "1,100,7" }, Rows(table));
            // A missing file yields null instead of an exception.
            Assert.Null(Form1.ReadCsvToDataTable(Path.Combine(dir, "MemoryInfo_missing.csv"), true));
        }

        #endregion

        #region File > Add > Index(CSV)

        [Fact]
        public void IndexFileNamesTheSourceLineOfEachTotal()
        {
            // Index rows are given out of order on purpose: output follows the memory table's
            // order, with FileLine inserted straight after Index.
            var joined = Form1.JoinDataTables(MemoryInfo(), IndexFile("2,b.cpp:20", "1,a.cpp:10"));

            Assert.Equal(new[] { "Index", "FileLine", "Time", "Count", "Size", "MB", "%" }, Columns(joined));
            Assert.Equal(new[] { "1,a.cpp:10,100,2,2097152,2,50", "1,a.cpp:10,200,1,1048576,1,25", "2,b.cpp:20,100,1,1048576,1,25" },
                Rows(joined));
        }

        [Fact]
        public void JoinFailsWithoutMemoryInfoOrWithAnIndexMissing()
        {
            Assert.Throws<NullReferenceException>(() => Form1.JoinDataTables(null, IndexFile("1,a.cpp:10")));
            // The memory table holds index 2 but the index file only lists 1, so the lookup for 2
            // throws.
            Assert.Throws<IndexOutOfRangeException>(() => Form1.JoinDataTables(MemoryInfo(), IndexFile("1,a.cpp:10")));
        }

        [Fact]
        public void CopyColumnsAddsOnlyTheColumnsOutputLacks()
        {
            var output = new DataTable();
            output.Columns.Add("Index", typeof(string));

            // The Index column already present keeps its string type; only FileLine is appended.
            Form1.CopyColumns(IndexFile("1,a.cpp:10"), ref output);

            Assert.Equal(new[] { "Index", "FileLine" }, Columns(output));
            Assert.Equal(typeof(string), output.Columns["Index"].DataType);
        }

        #endregion

        #region File > Save

        [Fact]
        public void SaveWritesTheGridAsShown()
        {
            // The "1," row gives index 1 an empty FileLine, which both exports must write as an
            // empty field.
            var joined = Form1.JoinDataTables(MemoryInfo(), IndexFile("1,", "2,b.cpp:20"));
            Grid.DataSource = joined;
            // Showing the form lets the bound grid build its rows, so the grid export has data to
            // write.
            form.Show();
            var gridFile = Path.Combine(dir, "grid.csv");
            var tableFile = Path.Combine(dir, "table.csv");

            Form1.ExportDatagridToCsv(Grid, gridFile, null, true);
            Form1.ExportDataTableToCsv(joined, tableFile, null, true);

            // No newline follows the last row, and both writers must produce exactly this text.
            var expected = string.Join(Environment.NewLine, "Index,FileLine,Time,Count,Size,MB,%",
                "1,,100,2,2097152,2,50", "1,,200,1,1048576,1,25", "2,b.cpp:20,100,1,1048576,1,25");
            Assert.Equal(expected, File.ReadAllText(gridFile, Encoding.Default));
            Assert.Equal(expected, File.ReadAllText(tableFile, Encoding.Default));
        }

        #endregion

        #region File > ClearAll

        [Fact]
        public void ClearAllUnbindsTheGridAndDropsTheTables()
        {
            Set("ResultTable", MemoryInfo());
            Set("File1Table", MemoryInfo());
            Get<ToolStripMenuItem>("file1ToolStripMenuItem").Text = "MemoryInfo_1.csv";
            Grid.DataSource = Get<DataTable>("ResultTable");

            Click("clearAllToolStripMenuItem");

            Assert.Null(Grid.DataSource);
            Assert.Null(Get<DataTable>("ResultTable"));
            Assert.Null(Get<DataTable>("File1Table"));
            // ClearAll also restores the default captions of both file items.
            Assert.Equal("New File", Get<ToolStripMenuItem>("file1ToolStripMenuItem").Text);
            Assert.Equal("Old File", Get<ToolStripMenuItem>("file2ToolStripMenuItem").Text);
        }

        #endregion

        #region CompareResult

        private void LoadSnapshots()
        {
            // As the New File and Old File items load them.
            Set("File1Table", Load("MemoryInfo_new.csv", "Index,Time,Size", "1,100,1024", "1,100,1024", "2,100,4096", "3,100,512"));
            // New and old differ on purpose: index 1 has the same count at different sizes, index
            // 2 is identical, and index 3 moves from time 100 to 200.
            Set("File2Table", Load("MemoryInfo_old.csv", "Index,Time,Size", "1,100,500", "1,100,500", "2,100,4096", "3,200,512"));
        }

        [Fact]
        public void IntersectShowsOldRowsMatchingIndexTimeAndCount()
        {
            LoadSnapshots();

            Click("IntersectToolStripMenuItem");

            var shown = (DataTable)Grid.DataSource;
            Assert.Equal(new[] { "Index", "Time", "Count", "Size", "MB" }, Columns(shown));
            // Matching uses Index, Time and Count, so index 1 appears with the old total of 1000
            // bytes; the trailing MB field is cut off before comparing.
            Assert.Equal(new[] { "1,100,2,1000", "2,100,1,4096" }, Rows(shown).Select(r => r.Substring(0, r.LastIndexOf(','))));
        }

        [Fact]
        public void ExceptShowsNewRowsWithNoMatch()
        {
            LoadSnapshots();

            Click("ExceptToolStripMenuItem");

            var shown = (DataTable)Grid.DataSource;
            Assert.Equal(new[] { "Index", "Time", "Count", "Size", "MB" }, Columns(shown));
            // Only index 3 at time 100 has no old row with the same Index, Time and Count.
            Assert.Equal(new[] { "3,100,1,512" }, Rows(shown).Select(r => r.Substring(0, r.LastIndexOf(','))));
        }

        [Fact]
        public void CompareDoesNothingUntilBothFilesAreLoaded()
        {
            Set("File1Table", MemoryInfo());

            Click("IntersectToolStripMenuItem");
            Click("ExceptToolStripMenuItem");

            // With File2Table still null, neither command binds anything to the grid.
            Assert.Null(Grid.DataSource);
        }

        #endregion
    }
}
