/*
 * Holds one heap's live blocks as rows of a read-only grid in a tab page, and marks each row whose
 * address does not follow on from the previous block. AddLine and DelLine change rows by line
 * index. Update must run afterwards to re-sort the rows by address and recount them; until it
 * does, the mark column and the count are stale.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace fragmentation_checker
{
	public class ViewPage : IDisposable
	{
		private TabPage mTabPage;

		private DataGridView mDataGridView;

		private DataGridViewTextBoxColumn[] mColumn;

		/// <summary>
		/// When set, Update rounds each expected address up to the row's alignment before it
		/// compares.
		/// </summary>
		private bool mExceptAlign;

		private int mFragmentCount;

		public ViewPage(string name)
		{
			string[] headerText = { "番号", "断片", "アドレス", "サイズ", "ファイル名", "行", "アライメント" };
			this.mTabPage = new TabPage(name);
			this.mDataGridView = new DataGridView();
			this.mDataGridView.Dock = DockStyle.Fill;
			// Every row is a block: there is no empty row for new entries, whose cells would be null.
			this.mDataGridView.AllowUserToAddRows = false;
			this.mDataGridView.ReadOnly = true;
			this.mColumn = new DataGridViewTextBoxColumn[7];
			for (int i = 0; i < 7; i++)
			{
				this.mColumn[i] = new DataGridViewTextBoxColumn();
				this.mColumn[i].HeaderText = headerText[i];
				this.mDataGridView.Columns.Add(this.mColumn[i]);
			}
			this.mTabPage.Controls.Add(this.mDataGridView);
		}

		private void ReleaseResources()
		{
			for (int i = 0; i < 7; i++)
			{
				this.mColumn[i]?.Dispose();
			}
			this.mColumn = null;
			this.mDataGridView?.Dispose();
			this.mTabPage?.Dispose();
		}

		public TabPage GetTabPage()
		{
			return this.mTabPage;
		}

		public unsafe void AddLine(uint adrs, uint size, sbyte* filename, uint row, int align, uint line_index)
		{
			this.mDataGridView.Rows.Add(new object[1] { line_index.ToString() });
			int rowCount = this.mDataGridView.RowCount - 1;
			this.mDataGridView.FirstDisplayedScrollingRowIndex = rowCount;
			// Eight uppercase hex digits make the text sort in Update order the rows by numeric
			// address.
			this.mDataGridView[2, rowCount].Value = adrs.ToString("X8");
			this.mDataGridView[3, rowCount].Value = size.ToString();
			this.mDataGridView[4, rowCount].Value = new string(filename);
			this.mDataGridView[5, rowCount].Value = row.ToString();
			this.mDataGridView[6, rowCount].Value = align.ToString();
			this.mDataGridView[0, rowCount].Value = line_index.ToString();
		}

		public void DelLine(int index)
		{
			// Removes only the first row whose line index matches; an unknown index leaves the
			// grid unchanged.
			for (int i = 0; i < this.mDataGridView.RowCount; i++)
			{
				int.TryParse(this.mDataGridView[0, i].Value.ToString(), out var result);
				if (result == index)
				{
					this.mDataGridView.Rows.RemoveAt(i);
					break;
				}
			}
		}

		public void Update()
		{
			this.mDataGridView.Sort(this.mColumn[2], ListSortDirection.Ascending);
			int expected = 0;
			int align = 0;
			int adrs = 0;
			int size = 0;
			int next = 0;
			this.mFragmentCount = 0;
			for (int i = 0; i < this.mDataGridView.RowCount; i++)
			{
				int.TryParse(this.mDataGridView[2, i].Value.ToString(), NumberStyles.HexNumber, null, out adrs);
				int.TryParse(this.mDataGridView[3, i].Value.ToString(), out size);
				// The next block is expected at this block's address plus its size plus 16. The
				// first row only sets this expectation and is never marked. Example: a block at
				// 0x1000 with size 32 expects 0x1030, so a following row at 0x1040 is marked.
				next = adrs + size + 16;
				if (expected != 0)
				{
					if (this.mExceptAlign)
					{
						int.TryParse(this.mDataGridView[6, i].Value.ToString(), out align);
						// Rounds expected up to a multiple of this row's alignment. Example:
						// 0x1030 with align 32 becomes 0x1040, so the row above is not marked in
						// this mode.
						if (expected % align != 0)
						{
							expected += align - expected % align;
						}
					}
					if (adrs != expected)
					{
						this.mDataGridView[1, i].Value = "○";
						this.mFragmentCount++;
					}
					else
					{
						this.mDataGridView[1, i].Value = "";
					}
				}
				expected = next;
			}
		}

		public void ChangeFragmentMode([MarshalAs(UnmanagedType.U1)] bool except_align)
		{
			this.mExceptAlign = except_align;
			this.Update();
		}

		public void SearchFragment()
		{
			int row = this.mDataGridView.FirstDisplayedScrollingRowIndex;
			int start = row + 1;
			// Looks for the next marked row below the first visible one, then wraps once and
			// searches again from row 1. Row 0 is skipped because Update never writes its mark
			// cell. If no mark is found, the view stays where it was.
			for (int i = 0; i < 2; i++)
			{
				for (int j = start; j < this.mDataGridView.RowCount; j++)
				{
					if (this.mDataGridView[1, j].Value.ToString() == "○")
					{
						row = j;
						// Setting i to 2 ends the outer loop as well.
						i = 2;
						break;
					}
				}
				start = 1;
			}
			this.mDataGridView.FirstDisplayedScrollingRowIndex = row;
		}

		public string GetViewPageName()
		{
			return this.mTabPage.Text;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetExceptAlign()
		{
			return this.mExceptAlign;
		}

		public int GetFragmentCount()
		{
			return this.mFragmentCount;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseResources();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
