/*
 * Drives Form1 as a user would while also acting as the unit. It writes text records into the
 * shared memory file smem13 in a fresh folder named by CTR_HIO_DIR, clicks buttons and pumps
 * window messages. After each step it checks the tabs, the grid columns and the fragment label.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using fragmentation_checker;
using Xunit;

public class FragmentCheckerTests
{
    /// <summary>
    /// Grows with each Unit call, so every write restates all records from offset 0, and a record
    /// cut off in one call can be finished by a later one.
    /// </summary>
    private string mRecords = "";

    // Plays the unit: the records so far stand from offset 0 of smem13, the rest of it is 0.
    private void Unit(string path, string records)
    {
        this.mRecords += records;
        using (var file = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
        {
            // ASCII gives one byte per character, so the string's Length is the byte count.
            file.Write(Encoding.ASCII.GetBytes(this.mRecords), 0, this.mRecords.Length);
        }
    }

    private static void Pump()
    {
        // Processes queued window messages for half a second so the form can act on the file and
        // on clicks.
        for (DateTime end = DateTime.Now.AddMilliseconds(500); DateTime.Now < end; Thread.Sleep(10))
        {
            Application.DoEvents();
        }
    }

    private static object[] Column(DataGridView grid, int column)
    {
        return grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[column].Value).ToArray();
    }

    [Fact]
    public void HeapRecordsShowOnePagePerHeapWithItsFragments()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        Environment.SetEnvironmentVariable("CTR_HIO_DIR", dir);
        string smem = Path.Combine(dir, "smem13");
        // The file is zero-filled, so bytes past the records read as 0.
        File.WriteAllBytes(smem, new byte[4096]);
        using (var form = new Form1())
        {
            form.Show();
            var tabs = (TabControl)form.Controls.Find("tabControl1", true)[0];
            var checkBox = (CheckBox)form.Controls.Find("checkBox1", true)[0];
            Control label = form.Controls.Find("fragment_count", true)[0];
            // 0x1040 follows 0x1000 + 32 + 16 only at its alignment of 64; 0x2000 is a real gap.
            this.Unit(smem, "FCA 1 00002000 16 b.c 30 16 3\nFCA 1 00001000 32 a.c 10 16 1\nFCA 2 00004000 8 c.c 5 16 9\nFCA 1 00001040 16 a.c 20 64 2\nFCA 1 000");
            ((Button)form.Controls.Find("button1", true)[0]).PerformClick();
            Pump();
            Assert.Equal(new[] { "1", "2" }, tabs.TabPages.Cast<TabPage>().Select(page => page.Text));
            var grid = (DataGridView)tabs.TabPages[0].Controls[0];
            // Rows come out sorted by address, whatever order the records arrived in.
            Assert.Equal(new object[] { "00001000", "00001040", "00002000" }, Column(grid, 2));
            Assert.Equal(new object[] { "a.c", "a.c", "b.c" }, Column(grid, 4));
            // 0x1040 is past 0x1030, and 0x2000 is past the 0x1040 block, so both rows get a mark
            // and the label counts 2.
            Assert.Equal(new object[] { null, "○", "○" }, Column(grid, 1));
            Assert.Equal("断片化数 2", label.Text);

            checkBox.Checked = true;
            Pump();
            // Once the box is checked, the 0x1040 block counts as following at its alignment,
            // which leaves one gap.
            Assert.Equal("断片化数 1", label.Text);
            grid.FirstDisplayedScrollingRowIndex = 0;
            ((Button)form.Controls.Find("button2", true)[0]).PerformClick();
            // button2 scrolls to row 2, the 0x2000 row, which is the one gap left.
            Assert.Equal(2, grid.FirstDisplayedScrollingRowIndex);

            // The record cut off above is ended now; a ninth heap finds no free page.
            this.Unit(smem, "03000 16 d.c 40 16 4\nFCD 1 3\n" + string.Concat(Enumerable.Range(3, 7).Select(heap => "FCA " + heap + " 00001000 8 e.c 1 16 1\n")));
            Pump();
            // The 0x2000 row, whose record ends in 3, is gone after FCD 1 3, and the finished
            // 0x3000 record takes its place at the end.
            Assert.Equal(new object[] { "00001000", "00001040", "00003000" }, Column(grid, 2));
            // 0x3000 starts a gap in turn, so the count stays 1.
            Assert.Equal("断片化数 1", label.Text);
            Assert.Equal(8, tabs.TabCount);
        }
    }
}
