/*
 * Polls a shared-memory channel every 100 ms for newline-ended text records that add or remove
 * heap blocks, and shows each heap in its own tab. Each tick copies the whole shared memory into
 * mBackupBuf. ReadHeapRecords walks it from mReadPos, and HandleRecord splits each record and
 * hands it to the ViewPage that GetViewPage finds or creates. The button and checkbox handlers act
 * on the page at the selected tab index.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using hio_pc;

namespace fragmentation_checker
{
	public class Form1 : Form
	{
		private TabControl tabControl1;

		private CheckBox checkBox1;

		private Button button1;

		private Button button2;

		private Label fragment_count;

		private Container components;

		private Timer timer1;

		/// <summary>
		/// Up to eight pages, one per heap ID. Slot i holds the page of tab i, because GetViewPage
		/// fills the first free slot while appending its tab and ClearViewPage empties all slots
		/// together.
		/// </summary>
		private ViewPage[] mViewPage;

		private HioSharedMemory mHio;

		/// <summary>
		/// Offset in the shared memory where the next unhandled record starts; it is reset to 0 on
		/// disconnect so that a new connection is read from the start.
		/// </summary>
		private int mReadPos;

		/// <summary>
		/// Allocated on the first read at the full shared-memory size, and freed only in
		/// ReleaseResources.
		/// </summary>
		private unsafe sbyte* mBackupBuf;

		private int mOldReadPos;

		private int mOldFCALineIndex;

		private int mOldFCDLineIndex;

		public unsafe Form1()
		{
			bool flag = false;
			try
			{
				this.InitializeComponent();
				this.mViewPage = new ViewPage[8];
				this.mHio = new HioSharedMemory();
				for (int i = 0; i < 8; i++)
				{
					this.mViewPage[i] = null;
				}
				this.mBackupBuf = null;
				flag = true;
			}
			finally
			{
				// If anything above throws, the partly built form is disposed before the exception
				// leaves the constructor.
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		private unsafe void ReleaseResources()
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
			this.ClearViewPage();
			this.mHio?.Dispose();
			if (this.mBackupBuf != null)
			{
				Module1.delete(this.mBackupBuf);
			}
		}

		private void InitializeComponent()
		{
			this.tabControl1 = new TabControl();
			this.checkBox1 = new CheckBox();
			this.button1 = new Button();
			this.button2 = new Button();
			this.fragment_count = new Label();
			this.components = new Container();
			this.timer1 = new Timer(this.components);
			base.SuspendLayout();
			this.tabControl1.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
			this.tabControl1.Location = new Point(12, 34);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new Size(676, 540);
			this.tabControl1.TabIndex = 0;
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new Point(12, 12);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new Size(172, 16);
			this.checkBox1.TabIndex = 1;
			this.checkBox1.Text = "アライメントによる断片化は無視";
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.CheckedChanged += this.checkBox1_CheckedChanged;
			this.button1.Location = new Point(613, 8);
			this.button1.Name = "button1";
			this.button1.Size = new Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "接続";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += this.button1_Click;
			this.button2.Location = new Point(190, 8);
			this.button2.Name = "button2";
			this.button2.Size = new Size(75, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "検索";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += this.button2_Click;
			this.fragment_count.AutoSize = true;
			this.fragment_count.Location = new Point(281, 12);
			this.fragment_count.Name = "fragment_count";
			this.fragment_count.Size = new Size(63, 12);
			this.fragment_count.TabIndex = 4;
			this.fragment_count.Text = "断片化数 0";
			this.fragment_count.TextAlign = ContentAlignment.TopCenter;
			this.timer1.Enabled = true;
			this.timer1.Interval = 100;
			this.timer1.Tick += this.timer1_Tick;
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(700, 586);
			base.Controls.Add(this.fragment_count);
			base.Controls.Add(this.button2);
			base.Controls.Add(this.button1);
			base.Controls.Add(this.checkBox1);
			base.Controls.Add(this.tabControl1);
			base.Name = "Form1";
			this.Text = "FragmentChecker";
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		public ViewPage GetViewPage(int heapID)
		{
			string name = heapID.ToString();
			// A page is matched by its tab name, which is the decimal heap ID. When all eight
			// slots are taken, a new heap gets null and its records are dropped.
			for (int i = 0; i < 8; i++)
			{
				if (this.mViewPage[i] != null && this.mViewPage[i].GetViewPageName() == name)
				{
					return this.mViewPage[i];
				}
			}
			for (int j = 0; j < 8; j++)
			{
				if (this.mViewPage[j] == null)
				{
					this.mViewPage[j] = new ViewPage(heapID.ToString());
					this.tabControl1.Controls.Add(this.mViewPage[j].GetTabPage());
					return this.mViewPage[j];
				}
			}
			return null;
		}

		public void ClearViewPage()
		{
			for (int i = 0; i < 8; i++)
			{
				if (this.mViewPage[i] != null)
				{
					this.mViewPage[i].Dispose();
					this.mViewPage[i] = null;
				}
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
			if (this.mHio.IsConnect())
			{
				this.mHio.DisConnect();
				this.button1.Text = "接続";
				this.ClearViewPage();
				this.mReadPos = 0;
			}
			else if (!this.mHio.Connect(13))
			{
				MessageBox.Show("hio boot failed!");
			}
			else
			{
				this.button1.Text = "接続中";
			}
		}

		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			int selectedIndex = this.tabControl1.SelectedIndex;
			if (selectedIndex < 0)
			{
				return;
			}
			if (this.mViewPage[selectedIndex] != null)
			{
				this.mViewPage[selectedIndex].ChangeFragmentMode(this.checkBox1.Checked);
			}
		}

		private void button2_Click(object sender, EventArgs e)
		{
			int selectedIndex = this.tabControl1.SelectedIndex;
			if (selectedIndex < 0)
			{
				return;
			}
			if (this.mViewPage[selectedIndex] != null)
			{
				this.mViewPage[selectedIndex].SearchFragment();
			}
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			if (this.mHio.IsConnect())
			{
				this.ReadHeapRecords();
			}
			int selectedIndex = this.tabControl1.SelectedIndex;
			if (selectedIndex >= 0 && this.mViewPage[selectedIndex] != null)
			{
				this.fragment_count.Text = "断片化数 " + this.mViewPage[selectedIndex].GetFragmentCount();
				// Setting Checked raises CheckedChanged only when the value differs, so switching
				// tabs pushes the new page's own mode back to it and re-runs its Update.
				this.checkBox1.Checked = this.mViewPage[selectedIndex].GetExceptAlign();
			}
		}

		/// <summary>
		/// Handles the records that the unit has ended with '\n' since the last call. Memory not
		/// written yet is 0.
		/// </summary>
		private unsafe void ReadHeapRecords()
		{
			int size = this.mHio.GetSmemSize();
			if (this.mBackupBuf == null)
			{
				this.mBackupBuf = (sbyte*)Module1.@new((uint)size);
			}
			if (!this.mHio.Read(this.mBackupBuf, (uint)size, 0))
			{
				return;
			}
			// The buffer is refilled from offset 0 on every tick, so records already handled are
			// skipped by starting at mReadPos. A record whose '\n' has not arrived yet is read
			// whole on a later tick. Example: starting at 0 with "FCD 2 7\nFCA 2 ..." and no
			// second '\n', only the first record is handled and mReadPos becomes 8.
			this.mOldReadPos = this.mReadPos;
			for (int i = this.mReadPos; i < size && this.mBackupBuf[i] != 0; i++)
			{
				if (this.mBackupBuf[i] == '\n')
				{
					this.HandleRecord(this.mBackupBuf + this.mReadPos, this.mBackupBuf + i);
					this.mReadPos = i + 1;
				}
			}
			// Pages are re-sorted and recounted only when at least one record was handled on this
			// tick.
			if (this.mReadPos != this.mOldReadPos)
			{
				for (int j = 0; j < 8; j++)
				{
					if (this.mViewPage[j] != null)
					{
						this.mViewPage[j].Update();
					}
				}
			}
		}

		/// <summary>
		/// "FCA heap address size file row align line_index" adds a block, "FCD heap line_index"
		/// removes one.
		/// </summary>
		private unsafe void HandleRecord(sbyte* record, sbyte* end)
		{
			// Each field is ended in place, so the file name is handed on as it stands in mBackupBuf.
			sbyte*[] field = new sbyte*[8];
			// A record holds at most eight space-separated fields; a ninth makes the store into
			// field throw.
			int count = 0;
			field[count++] = record;
			for (sbyte* p = record; p < end; p++)
			{
				if (*p == ' ')
				{
					*p = 0;
					field[count++] = p + 1;
				}
			}
			*end = 0;
			// Field 1 is the decimal heap ID, so even a removal creates the page of a new heap.
			// Example: "FCD 3 17" removes the row with line index 17 from page "3".
			ViewPage viewPage = this.GetViewPage(int.Parse(new string(field[1])));
			if (viewPage == null)
			{
				return;
			}
			if (new string(field[0]) == "FCA")
			{
				// The address is parsed as hex and the other numbers as decimal. Field 4 points
				// into mBackupBuf, and AddLine copies it into a string before the next refill.
				viewPage.AddLine(Convert.ToUInt32(new string(field[2]), 16), uint.Parse(new string(field[3])), field[4], uint.Parse(new string(field[5])), int.Parse(new string(field[6])), uint.Parse(new string(field[7])));
			}
			else if (new string(field[0]) == "FCD")
			{
				viewPage.DelLine(int.Parse(new string(field[2])));
			}
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.ReleaseResources();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
