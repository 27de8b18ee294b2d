/*
 * Wraps a host I/O handle opened on one shared-memory channel, and reads or writes it at byte
 * offsets. Unlike Hio, Connect marks the connection live at once, with no polling. Read and Write
 * return false until Connect has succeeded.
 */
using System;
using System.Runtime.InteropServices;

namespace hio_pc
{
	public partial class HioSharedMemory : IDisposable
	{
		private unsafe CCTRHostIO* mHostIO;

		private int mCH;

		private bool mReqConnect;

		private bool mIsConnect;

		private static int READ_BUF_SIZE = 1024;

		public unsafe HioSharedMemory()
		{
			this.mHostIO = (CCTRHostIO*)Module1.@new((uint)sizeof(CCTRHostIO));
		}

		private unsafe void ReleaseResources()
		{
			// Closes the shared memory only if it is connected, then frees the handle.
			if (this.mIsConnect)
			{
				this.DisConnect();
			}
			Module1.delete(this.mHostIO);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Connect(int ch)
		{
			if (Module1.OpenSharedMemory(this.mHostIO, ch) < 0)
			{
				return false;
			}
			this.mCH = ch;
			this.mReqConnect = true;
			this.mIsConnect = true;
			return true;
		}

		public unsafe void DisConnect()
		{
			Module1.CloseSharedMemory(this.mHostIO, this.mCH);
			this.mReqConnect = false;
			this.mIsConnect = false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Read(void* recv_data, uint recv_size, int ofs)
		{
			if (!this.mIsConnect)
			{
				return false;
			}
			// Any nonnegative result counts as success; the byte count is not passed back to the
			// caller.
			return Module1.ReadSharedMemory(this.mHostIO, this.mCH, ofs, recv_data, (int)recv_size) >= 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Write(void* send_data, uint send_size, int ofs)
		{
			if (!this.mIsConnect)
			{
				return false;
			}
			return Module1.WriteSharedMemory(this.mHostIO, this.mCH, ofs, send_data, (int)send_size) >= 0;
		}

		public unsafe int GetSmemSize()
		{
			// Uses mCH, which stays 0 until Connect sets it.
			return Module1.GetSharedMemorySize(this.mHostIO, this.mCH);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsConnect()
		{
			return this.mIsConnect;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReleaseResources();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
