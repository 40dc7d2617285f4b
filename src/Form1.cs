/*
 * Loads memory-report CSV files into typed DataTables, shows them in a grid, and writes the grid
 * back out as CSV. Report rows are collapsed per Index and Time into a count, a summed size,
 * megabytes and a percentage of the total. A separate index CSV can then be joined on Index to add
 * its other columns. Two grouped reports can also be compared, listing rows of the old one that
 * match the new one on Index, Time and Count, or rows of the new one with no such match. The
 * tables live in static fields that the menu handlers share, so the index load needs a report
 * loaded first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace AnalyzeMemory
{
    /// <summary>
    /// Main window: a menu strip over a grid that fills the rest of the client area and shows
    /// whichever table the last action produced.
    /// </summary>
    public class Form1 : Form
    {
        #region Data Members
        #region Fields

        /// <summary>
        /// Container for designer components; it is released in Dispose.
        /// </summary>
        private IContainer components = null;

        #endregion
                
        private DataGridView dgvResult;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem addToolStripMenuItem;
        private ToolStripMenuItem cSVToolStripMenuItem;
        private OpenFileDialog openFileDialog1;
        private ToolStripMenuItem indexCSVToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private SaveFileDialog saveFileDialog1;
        private ToolStripMenuItem clearAllToolStripMenuItem;
        private ToolStripMenuItem compareResultToolStripMenuItem;
        private ToolStripMenuItem file1ToolStripMenuItem;
        private ToolStripMenuItem file2ToolStripMenuItem;
        private ToolStripMenuItem IntersectToolStripMenuItem;
        private ToolStripMenuItem ExceptToolStripMenuItem;

        /// <summary>
        /// Static tables shared by all handlers: the loaded report, the index file, and the joined
        /// result of the two.
        /// </summary>
        private static DataTable ResultTable;
        private static DataTable IndexTable;
        private static DataTable JoinTable;

        /// <summary>
        /// The two reports picked under CompareResult ("New File" and "Old File"); the intersect
        /// and except handlers read these.
        /// </summary>
        private static DataTable File1Table;
        private static DataTable File2Table;
        private static DataTable CmpResultTable;

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit dispose, not when called from the
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            dgvResult = new DataGridView();
            menuStrip1 = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem();
            addToolStripMenuItem = new ToolStripMenuItem();
            cSVToolStripMenuItem = new ToolStripMenuItem();
            indexCSVToolStripMenuItem = new ToolStripMenuItem();
            saveToolStripMenuItem = new ToolStripMenuItem();
            clearAllToolStripMenuItem = new ToolStripMenuItem();
            compareResultToolStripMenuItem = new ToolStripMenuItem();
            file1ToolStripMenuItem = new ToolStripMenuItem();
            file2ToolStripMenuItem = new ToolStripMenuItem();
            IntersectToolStripMenuItem = new ToolStripMenuItem();
            openFileDialog1 = new OpenFileDialog();
            saveFileDialog1 = new SaveFileDialog();
            ExceptToolStripMenuItem = new ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)dgvResult).BeginInit();
            menuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // dgvResult
            // 
            dgvResult.AllowUserToOrderColumns = true;
            dgvResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvResult.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvResult.Dock = DockStyle.Fill;
            dgvResult.Location = new Point(0, 24);
            dgvResult.Name = "dgvResult";
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = SystemColors.Control;
            dataGridViewCellStyle2.Font = new Font("PMingLiU", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            dataGridViewCellStyle2.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle2.NullValue = null;
            dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            dgvResult.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
            dgvResult.RowTemplate.Height = 24;
            dgvResult.Size = new Size(1040, 816);
            dgvResult.TabIndex = 0;
            // 
            // menuStrip1
            // 
            menuStrip1.Items.AddRange(new ToolStripItem[] {
            fileToolStripMenuItem,
            compareResultToolStripMenuItem});
            menuStrip1.Location = new Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new Size(1040, 24);
            menuStrip1.TabIndex = 1;
            menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            addToolStripMenuItem,
            saveToolStripMenuItem,
            clearAllToolStripMenuItem});
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new Size(39, 20);
            fileToolStripMenuItem.Text = "&File";
            // 
            // addToolStripMenuItem
            // 
            addToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            cSVToolStripMenuItem,
            indexCSVToolStripMenuItem});
            addToolStripMenuItem.Name = "addToolStripMenuItem";
            addToolStripMenuItem.Size = new Size(119, 22);
            addToolStripMenuItem.Text = "&Add";
            // 
            // cSVToolStripMenuItem
            // 
            cSVToolStripMenuItem.Name = "cSVToolStripMenuItem";
            cSVToolStripMenuItem.Size = new Size(177, 22);
            cSVToolStripMenuItem.Text = "&MemoryInfo(CSV)";
            cSVToolStripMenuItem.Click += new EventHandler(cSVToolStripMenuItem_Click);
            // 
            // indexCSVToolStripMenuItem
            // 
            indexCSVToolStripMenuItem.Name = "indexCSVToolStripMenuItem";
            indexCSVToolStripMenuItem.Size = new Size(177, 22);
            indexCSVToolStripMenuItem.Text = "&Index(CSV)";
            indexCSVToolStripMenuItem.Click += new EventHandler(indexCSVToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            saveToolStripMenuItem.Size = new Size(119, 22);
            saveToolStripMenuItem.Text = "&Save";
            saveToolStripMenuItem.Click += new EventHandler(saveToolStripMenuItem_Click);
            // 
            // clearAllToolStripMenuItem
            // 
            clearAllToolStripMenuItem.Name = "clearAllToolStripMenuItem";
            clearAllToolStripMenuItem.Size = new Size(119, 22);
            clearAllToolStripMenuItem.Text = "&ClearAll";
            clearAllToolStripMenuItem.Click += new EventHandler(clearAllToolStripMenuItem_Click);
            // 
            // compareResultToolStripMenuItem
            // 
            compareResultToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            file1ToolStripMenuItem,
            file2ToolStripMenuItem,
            IntersectToolStripMenuItem,
            ExceptToolStripMenuItem});
            compareResultToolStripMenuItem.Name = "compareResultToolStripMenuItem";
            compareResultToolStripMenuItem.Size = new Size(107, 20);
            compareResultToolStripMenuItem.Text = "CompareResult";
            // 
            // file1ToolStripMenuItem
            // 
            file1ToolStripMenuItem.Name = "file1ToolStripMenuItem";
            file1ToolStripMenuItem.Size = new Size(152, 22);
            file1ToolStripMenuItem.Text = "New File";
            file1ToolStripMenuItem.Click += new EventHandler(file1ToolStripMenuItem_Click);
            // 
            // file2ToolStripMenuItem
            // 
            file2ToolStripMenuItem.Name = "file2ToolStripMenuItem";
            file2ToolStripMenuItem.Size = new Size(152, 22);
            file2ToolStripMenuItem.Text = "Old File";
            file2ToolStripMenuItem.Click += new EventHandler(file2ToolStripMenuItem_Click);
            // 
            // IntersectToolStripMenuItem
            // 
            IntersectToolStripMenuItem.Name = "IntersectToolStripMenuItem";
            IntersectToolStripMenuItem.Size = new Size(152, 22);
            IntersectToolStripMenuItem.Text = "交集";
            IntersectToolStripMenuItem.Click += new EventHandler(IntersectToolStripMenuItem_Click);
            // 
            // openFileDialog1
            // 
            openFileDialog1.FileName = "openFileDialog1";
            // 
            // ExceptToolStripMenuItem
            // 
            ExceptToolStripMenuItem.Name = "ExceptToolStripMenuItem";
            ExceptToolStripMenuItem.Size = new Size(152, 22);
            ExceptToolStripMenuItem.Text = "差集";
            ExceptToolStripMenuItem.Click += new EventHandler(ExceptToolStripMenuItem_Click);
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1040, 840);
            Controls.Add(dgvResult);
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;
            Name = "Form1";
            Text = "Form1";
            ((System.ComponentModel.ISupportInitialize)dgvResult).EndInit();
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the menus and grid and wires each menu item to its Click handler below.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads a memory report and shows it; for a file whose name contains "MemoryInfo", the
        /// table shown is already grouped by Index and Time.
        /// </summary>
        private void cSVToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(openFileDialog1.InitialDirectory))
                    openFileDialog1.InitialDirectory = @"D:\_Game\4.0.0";
                openFileDialog1.Filter = "CSV Files(*.csv)|*.csv";
                openFileDialog1.Title = "開啟CSV檔";
                openFileDialog1.FileName = string.Empty;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    var file = openFileDialog1.FileName;
                    // Replaces any earlier report; ReadCsvToDataTable returns null when the file
                    // does not exist, leaving the grid empty.
                    ResultTable = ReadCsvToDataTable(file , true);
                    dgvResult.DataSource = ResultTable;
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the index CSV and joins it onto the report loaded through MemoryInfo(CSV); without
        /// that report the join fails and the error is shown in a message box.
        /// </summary>
        private void indexCSVToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (openFileDialog1.InitialDirectory == null || openFileDialog1.InitialDirectory == string.Empty)
                    openFileDialog1.InitialDirectory = @"D:\_Game\4.0.0";
                openFileDialog1.Filter = "CSV Files(*.csv)|*.csv";
                openFileDialog1.Title = "開啟CSV檔";
                openFileDialog1.FileName = string.Empty;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    var file = openFileDialog1.FileName;
                    IndexTable = ReadCsvToDataTable(file, true);
                    // Each report row must have at least one index row with the same Index,
                    // because CopyData reads the first match.
                    JoinTable = JoinDataTables(ResultTable, IndexTable);
                    // The report is cleared and released once joined, so loading another index
                    // file needs the report to be loaded again.
                    ResultTable.Clear();
                    ResultTable = null;

                    dgvResult.DataSource = JoinTable;
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves whatever the grid currently shows, with the header row taken from the grid's
        /// column names.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(saveFileDialog1.InitialDirectory))
                    saveFileDialog1.InitialDirectory = @"D:\_Game\4.0.0";
                saveFileDialog1.Filter = "CSV Files(*.csv)|*.csv";
                saveFileDialog1.Title = "儲存CSV檔";
                saveFileDialog1.FileName = "Result.CSV";

                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    var FileName = saveFileDialog1.FileName;

                    if (!string.IsNullOrEmpty(FileName))
                        ExportDatagridToCsv(dgvResult, FileName, null, true);
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Unbinds the grid before clearing the tables it may be showing, then releases every
        /// loaded table and restores the compare menu captions.
        /// </summary>
        private void clearAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            dgvResult.DataSource = null;
            if (ResultTable != null)
            {
                ResultTable.Clear();
                ResultTable = null;
            }
            if(IndexTable != null)
            {
                IndexTable.Clear();
                IndexTable = null;
            }
            if (JoinTable != null)
            {
                JoinTable.Clear();
                JoinTable = null;
            }
            if (File1Table != null)
            {
                File1Table.Clear();
                File1Table = null;
            }
            if (File2Table != null)
            {
                File2Table.Clear();
                File2Table = null;
            }

            file1ToolStripMenuItem.Text = "New File";
            file2ToolStripMenuItem.Text = "Old File";
        }

        /// <summary>
        /// Picks the "New File" report for comparison; the menu caption is replaced by the chosen
        /// file name so both selections stay visible.
        /// </summary>
        private void file1ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(openFileDialog1.InitialDirectory))
                    openFileDialog1.InitialDirectory = @"D:\_Game\4.0.0";
                openFileDialog1.Filter = "CSV Files(*.csv)|*.csv";
                openFileDialog1.Title = "開啟CSV檔";
                openFileDialog1.FileName = string.Empty;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    var file = openFileDialog1.FileName;
                    File1Table = ReadCsvToDataTable(file, true);
                    file1ToolStripMenuItem.Text = file.Substring(file.LastIndexOf('\\') + 1);
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same as the "New File" handler, but stores the "Old File" report in File2Table.
        /// </summary>
        private void file2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(openFileDialog1.InitialDirectory))
                    openFileDialog1.InitialDirectory = @"D:\_Game\4.0.0";
                openFileDialog1.Filter = "CSV Files(*.csv)|*.csv";
                openFileDialog1.Title = "開啟CSV檔";
                openFileDialog1.FileName = string.Empty;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    var file = openFileDialog1.FileName;
                    File2Table = ReadCsvToDataTable(file, true);
                    file2ToolStripMenuItem.Text = file.Substring(file.LastIndexOf('\\') + 1);
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the old-file rows that have a row in the new file with equal Index, Time and
        /// Count; one new-file row can add several old-file rows.
        /// </summary>
        private void IntersectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Both reports must be chosen first; otherwise the click does nothing.
                if (File1Table == null || File2Table == null)
                    return;

                // Clone copies only the schema, so the result starts empty with the new file's
                // columns.
                var tmpTable = File1Table.Clone();
                DataRow[] selectR;

                foreach (DataRow row in File1Table.Rows)
                {
                    // The values go into the filter unquoted, so the Index, Time and Count columns
                    // must hold numbers, as they do in a grouped report.
                    selectR = File2Table.Select(string.Format("Index = {0} AND Time = {1} AND Count = {2}",
                        row["Index"],
                        row["Time"],
                        row["Count"]));
                    if (selectR == null || selectR.Length == 0)
                    {
                        continue;
                    }

                    foreach (DataRow r in selectR)
                    {
                        tmpTable.Rows.Add(r.ItemArray);
                    }
                }
                // The percentage column is dropped because each value is relative to its own
                // file's total and does not compare across files.
                tmpTable.Columns.Remove("%");

                dgvResult.DataSource = tmpTable;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the new-file rows that have no old-file row with equal Index, Time and Count.
        /// </summary>
        private void ExceptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (File1Table == null || File2Table == null)
                    return;

                var tmpTable = File1Table.Clone();
                DataRow[] selectR;

                foreach (DataRow row in File1Table.Rows)
                {
                    selectR = File2Table.Select(string.Format("Index = {0} AND Time = {1} AND Count = {2}",
                        row["Index"],
                        row["Time"],
                        row["Count"]));
                    if (selectR.Length != 0)
                    {
                        continue;
                    }

                    // Here the row comes from the new file, unlike the intersect handler, which
                    // adds the matching old-file rows.
                    tmpTable.Rows.Add(row.ItemArray);
                }
                tmpTable.Columns.Remove("%");

                dgvResult.DataSource = tmpTable;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Returns every line of the file as a string, or null when the file does not exist.
        /// </summary>
        public static List<string> ReadCsvToList(string FileName)
        {
            FileInfo fileInfo = new FileInfo(FileName);
            List<string> arrayList = new List<string>();

            try
            {
                //讀取本地CSV檔案至陣列中
                if (fileInfo.Exists)
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(FileName))
                        {
                            // Peek returns -1 at end of stream, so the loop reads until the last
                            // line, including a final empty one.
                            while (sr.Peek() >= 0)
                            {
                                arrayList.Add(sr.ReadLine());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                    return arrayList;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Splits each line on commas into a DataTable; a header row sets typed columns and is
        /// skipped as data.
        /// </summary>
        public static DataTable ReadCsvToDataTable(string FileName , bool HasColumnName)
        {
            var arrayList = ReadCsvToList(FileName);
            string[] toBeSplit = { "," };

            DataTable resultTable = new DataTable();
            //是否需要讀取 Headers 記錄
            int start = HasColumnName ? 1 : 0;

            if (arrayList != null)
            {
                try
                {
                    //建立表格欄位
                    string[] headCol = arrayList[0].Split(toBeSplit, StringSplitOptions.None);
                    // Only header names matched case-insensitively below get a column, typed as
                    // int, long, float or string; other names get none, so a data line must not
                    // have more fields than there are recognised columns.
                    if (HasColumnName)
                    {
                        
                        for (int i = 0; i < headCol.Length; i++)
                        {
                            switch(headCol[i].ToLower())
                            {
                                case "fileline":
                                    resultTable.Columns.Add(headCol[i], typeof(string));
                                    break;
                                case "index":
                                    resultTable.Columns.Add(headCol[i], typeof(int));
                                    break;
                                case "count":
                                    resultTable.Columns.Add(headCol[i], typeof(int));
                                    break;
                                case "size":
                                    resultTable.Columns.Add(headCol[i], typeof(int));
                                    break;
                                case "time":
                                    resultTable.Columns.Add(headCol[i], typeof(long));
                                    break;
                                case "mb":
                                    resultTable.Columns.Add(headCol[i], typeof(float));
                                    break;
                                case "%":
                                    resultTable.Columns.Add(headCol[i], typeof(float));
                                    break;
                            }
                        }
                    }
                    // Rows.Add converts each string field to its column's type, e.g. "1048576"
                    // into an int Size.
                    for (int i = start; i < arrayList.Count; i++)
                    {
                        //得到每一筆資料
                        string[] items = arrayList[i].Split(toBeSplit, StringSplitOptions.None);
                        resultTable.Rows.Add(items);
                    }

                    // Only report files, recognised by name and by having Index and Time columns,
                    // are grouped; an index file is returned as read.
                    if(FileName.Contains("MemoryInfo") && resultTable.Columns["Index"] != null && resultTable.Columns["Time"] != null)
                        resultTable = GroupMemoryInfo(resultTable);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // The line list is emptied whether or not parsing succeeded.
                    arrayList.Clear();
                }
                return resultTable;
            }
            else
                return null;
        }

        /// <summary>
        /// Collapses all rows sharing an Index and Time into one summary row with their count and
        /// total size; MB and % are filled in by column expressions.
        /// </summary>
        private static DataTable GroupMemoryInfo(DataTable table)
        {
            // Scratch table with the input's schema that holds one group's rows at a time so
            // Compute runs over that group only.
            var groupData = table.Clone();

            var statistic_table = new DataTable { TableName = "Statistic" };
            statistic_table.Columns.Add("Index", typeof(int));
            statistic_table.Columns.Add("Time", typeof(long));
            statistic_table.Columns.Add("Count", typeof(int));
            statistic_table.Columns.Add("Size", typeof(int));
            statistic_table.Columns.Add("MB", typeof(float));
            statistic_table.Columns.Add("%", typeof(float));
            try
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // A pair already summarised is skipped, so each Index and Time produces a
                    // single row no matter how many times it occurs.
                    var inspectList = statistic_table.Select(string.Format("Index = '{0}' AND Time = '{1}'", table.Rows[i]["Index"], table.Rows[i]["Time"]));
                    if (inspectList.Length != 0)
                        continue;

                    var rows = table.Select(string.Format("Index = '{0}' AND Time = '{1}'", table.Rows[i]["Index"], table.Rows[i]["Time"]));
                    if (rows.Length == 0)
                        continue;

                    foreach (var r in rows)
                    {
                        groupData.Rows.Add(r.ItemArray);
                    }

                    var statistic_row = statistic_table.NewRow();
                    statistic_row["Index"] = rows[0]["Index"];
                    statistic_row["Time"] = rows[0]["Time"];
                    // Example: three rows with Index 5 and Time 100 and sizes 10, 20 and 30 give
                    // Count 3 and Size 60.
                    statistic_row["Count"] = groupData.Compute("COUNT(Index)", "");
                    statistic_row["Size"] = groupData.Compute("SUM(Size)", "");
                    statistic_table.Rows.Add(statistic_row);
                    // Emptied so the next group's Compute does not include these rows.
                    groupData.Rows.Clear();
                }

                // SUM(Size) here spans the whole summary table, so each row gets its share of the
                // total; with sizes 60 and 140, the first row gets 30.
                statistic_table.Columns["%"].Expression = "Size / SUM(Size) * 100";
                // Example: a Size of 2097152 gives an MB of 2.
                statistic_table.Columns["MB"].Expression = "Size / 1024 / 1024";
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return statistic_table;
        }

        /// <summary>
        /// Builds a table with fixed columns and fills it with one row per report row, taking the
        /// report's columns and adding the index file's remaining ones.
        /// </summary>
        public static DataTable JoinDataTables(DataTable firstTable, DataTable secondTable)
        {
            try
            {
                var destinationTable = new DataTable();
                destinationTable.Columns.Add("Index", typeof(int));
                destinationTable.Columns.Add("FileLine", typeof(string));
                destinationTable.Columns.Add("Time", typeof(long));
                destinationTable.Columns.Add("Count", typeof(int));
                destinationTable.Columns.Add("Size", typeof(int));
                destinationTable.Columns.Add("MB", typeof(float));
                destinationTable.Columns.Add("%", typeof(float));


                // The report is the first table, so its values win for any column both files have,
                // and only columns missing from it come from the index file.
                CopyData(firstTable, secondTable, ref destinationTable, "Index");

                return destinationTable;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// For each row of the first table, copies its values by column name, then fills the
        /// columns only the second table has from the first second-table row with the same key.
        /// </summary>
        public static void CopyData(DataTable tableOne, DataTable tableTwo, ref DataTable destinationTable, string columnName)
        {
            try
            {
                foreach (DataRow dr in tableOne.Rows)
                {
                    var row = destinationTable.NewRow();
                    // The destination must have every column of the first table; computed MB and %
                    // values are copied as plain numbers.
                    foreach (DataColumn cl in tableOne.Columns)
                    {
                        row[cl.ColumnName] = dr[cl.ColumnName];
                    }

                    string filterExpression = String.Empty;
                    DataRow[] selectedRows;
                    // With columnName "Index" and a value of 7, the filter is Index = '7'.
                    filterExpression = columnName + " = '" + dr[columnName] + "'";
                    selectedRows = tableTwo.Select(filterExpression);

                    foreach (DataColumn cl in tableTwo.Columns)
                    {
                        if (tableOne.Columns.Contains(cl.ColumnName))
                            continue;
                        else
                            row[cl.ColumnName] = selectedRows[0][cl.ColumnName];
                    }
                    // One destination row is added per first-table row, so the row count and order
                    // follow the first table.
                    destinationTable.Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds to the output a column of the same name and type for each input column not already
        /// present.
        /// </summary>
        public static void CopyColumns(DataTable table, ref DataTable output)
        {
            try
            {
                foreach (DataColumn dc in table.Columns)
                {
                    var newColumn = new DataColumn(dc.ColumnName, dc.DataType);
                    AddColumn(newColumn, ref output);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A column whose name already exists is left out, so the first one added keeps its type.
        /// </summary>
        public static void AddColumn(DataColumn dc, ref DataTable dt)
        {
            if (!dt.Columns.Contains(dc.ColumnName))
            {
                dt.Columns.Add(dc);
            }
        }

        /// <summary>
        /// Writes the grid's cells as comma-separated lines, with an optional header line, using
        /// the system's default encoding.
        /// </summary>
        public static void ExportDatagridToCsv(DataGridView dataGridView1, String FileName, string[] ColumnName, bool HasColumnName)
        {
            //建立要寫入的訊息
            String s = string.Empty;
            if (HasColumnName)
            {
                // Without explicit names, the header uses the grid column names, which for a bound
                // table are the table's column names.
                if (ColumnName == null)
                {
                    ColumnName = new string[dataGridView1.Columns.Count];
                    for (int i = 0; i < dataGridView1.Columns.Count; i++)
                    {
                        ColumnName[i] = dataGridView1.Columns[i].Name;
                    }
                }
                s = string.Join(",", ColumnName);
            }

            // Stops one row short, leaving out the grid's last row, which by default is the blank
            // row for adding new entries.
            for (int i = 0; i < dataGridView1.Rows.Count - 1; i++)
            {
                for (int j = 0; j < dataGridView1.Rows[i].Cells.Count; j++)
                {
                    if (!string.IsNullOrEmpty(dataGridView1[j, i].Value.ToString()))
                    {
                        // A row's first cell starts a new line unless nothing has been written
                        // yet; later cells are prefixed by a comma, so a header A,B and a row 1,2
                        // give "A,B", a line break, then "1,2".
                        if (j > 0)
                            s = s + "," + dataGridView1[j, i].Value.ToString();
                        else
                        {
                            if (string.IsNullOrEmpty(s))
                                s = dataGridView1[j, i].Value.ToString();
                            else
                                s = s + Environment.NewLine + dataGridView1[j, i].Value.ToString();
                        }
                    }
                    else
                    {
                        // An empty cell still writes its separator, so the columns stay aligned.
                        if (j > 0)
                            s += ",";
                        else
                            s += Environment.NewLine;
                    }
                 }
            }
            //訊息存到檔案中
            if (!string.IsNullOrEmpty(s))
            {
                // Nothing is written when there is neither a header nor any data.
                File.WriteAllText(FileName, s , Encoding.Default);
            }
        }

        /// <summary>
        /// Same output as ExportDatagridToCsv, but read from a DataTable, including all its rows,
        /// with the header taken from the table's column names.
        /// </summary>
        public static void ExportDataTableToCsv(DataTable dt, String FileName, string[] ColumnName, bool HasColumnName)
        {
            //建立要寫入的訊息
            String s = string.Empty;
            if (HasColumnName)
            {
                if (ColumnName == null)
                {
                    ColumnName = new string[dt.Columns.Count];
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        ColumnName[i] = dt.Columns[i].ColumnName;
                    }
                }
                s = string.Join(",", ColumnName);
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    if (!string.IsNullOrEmpty(dt.Rows[i][j].ToString()))
                    {
                        if (j > 0)
                            s = s + "," + dt.Rows[i][j].ToString();
                        else
                        {
                            if (string.IsNullOrEmpty(s))
                                s = dt.Rows[i][j].ToString();
                            else
                                s = s + Environment.NewLine + dt.Rows[i][j].ToString();
                        }
                    }
                    else
                    {
                        if (j > 0)
                            s += ",";
                        else
                            s += Environment.NewLine;
                    }
                }
            }
            //訊息存到檔案中

            if (!string.IsNullOrEmpty(s))
            {
                File.WriteAllText(FileName, s, Encoding.Default);
            }
        }

        #endregion

    }
}
