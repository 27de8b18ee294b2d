/*
 * Wraps a host I/O handle with a read channel and a write channel, which may be the same. Connect
 * opens the channels, but IsConnect turns true only once Update is polled and sees them connected,
 * and Read and Write fail until then. Read with attr 0 does not block. The first call starts a
 * HioThread that fills mReadBuf. Later calls return false until the thread has stored a nonzero
 * size; the call that sees it copies the data and allows a new request.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace hio_pc
{
	public partial class Hio : IDisposable
	{
		private unsafe CCTRHostIO* mHostIO;

		private int mReadCH;

		private int mWriteCH;

		private bool mReqConnect;

		private bool mIsConnect;

		/// <summary>
		/// True from the start of a background read until Read has handed out its data.
		/// </summary>
		private bool mReadReq;

		private unsafe sbyte* mReadBuf;

		/// <summary>
		/// Written by the background thread and read here; a nonzero value means the pending read
		/// has finished.
		/// </summary>
		private unsafe int* mReadSize;

		private static int READ_BUF_SIZE = 1024;

		public unsafe Hio()
		{
			this.mHostIO = (CCTRHostIO*)Module1.@new((uint)sizeof(CCTRHostIO));
			this.mReadBuf = (sbyte*)Module1.@new((uint)READ_BUF_SIZE);
			this.mReadSize = (int*)Module1.@new(sizeof(int));
		}

		private unsafe void ReleaseResources()
		{
			// A channel that is open but not yet connected is closed too.
			if (this.mReqConnect)
			{
				this.DisConnect();
			}
			Module1.delete(this.mReadSize);
			Module1.delete(this.mReadBuf);
			Module1.delete(this.mHostIO);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Connect(int read_ch, int write_ch)
		{
			if (Module1.OpenChannel(this.mHostIO, read_ch) < 0)
			{
				return false;
			}
			if (read_ch != write_ch && Module1.OpenChannel(this.mHostIO, write_ch) < 0)
			{
				// If the write channel fails to open, the read channel is closed again so that
				// Connect leaves nothing open.
				Module1.CloseChannel(this.mHostIO, read_ch);
				return false;
			}
			this.mReadCH = read_ch;
			this.mWriteCH = write_ch;
			this.mReqConnect = true;
			return true;
		}

		public unsafe void DisConnect()
		{
			// Both channels are disconnected before either is closed, and equal channel numbers
			// are handled only once.
			Module1.Disconnect(this.mHostIO, this.mReadCH);
			if (this.mReadCH != this.mWriteCH)
			{
				Module1.Disconnect(this.mHostIO, this.mWriteCH);
			}
			Module1.CloseChannel(this.mHostIO, this.mReadCH);
			if (this.mReadCH != this.mWriteCH)
			{
				Module1.CloseChannel(this.mHostIO, this.mWriteCH);
			}
			this.mReqConnect = false;
			this.mIsConnect = false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Read(void* recv_data, uint recv_size, int attr)
		{
			if (!this.mIsConnect)
			{
				return false;
			}
			if (attr == 0)
			{
				if (this.mReadReq)
				{
					if (*this.mReadSize != 0)
					{
						// The thread read at most min(recv_size, 1024) bytes, so no more is copied.
						Module1.memcpy(recv_data, this.mReadBuf, (uint)Math.Min(recv_size, (uint)READ_BUF_SIZE));
						this.mReadReq = false;
						return true;
					}
					return false;
				}
				this.mReadReq = true;
				*this.mReadSize = 0;
				// The thread writes into mReadBuf and mReadSize, which this object allocated in
				// its constructor.
				HioThread hioThread = new HioThread(this.mHostIO, this.mReadCH, this.mReadBuf, (int)Math.Min(recv_size, (uint)READ_BUF_SIZE), this.mReadSize);
				Thread thread = new Thread(hioThread.ReadThread);
				thread.Start();
				return false;
			}
			// Any other attr reads synchronously into the caller's buffer with the full requested
			// size.
			return Module1.Read(this.mHostIO, this.mReadCH, recv_data, (int)recv_size, attr) >= 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Write(void* send_data, uint send_size, int attr)
		{
			if (!this.mIsConnect)
			{
				return false;
			}
			int written = Module1.Write(this.mHostIO, this.mWriteCH, send_data, (int)send_size, attr);
			// Every write is flushed at once; the result reflects only the write.
			Module1.Flush(this.mHostIO, this.mWriteCH);
			return written >= 0;
		}

		public unsafe void Update()
		{
			// Update must be polled. The connection counts only once requested and once every
			// distinct channel gives 1 from Module1.GetConnectState.
			if (this.mReqConnect && !this.mIsConnect && Module1.GetConnectState(this.mHostIO, this.mReadCH, 0) == 1 && (this.mReadCH == this.mWriteCH || Module1.GetConnectState(this.mHostIO, this.mWriteCH, 0) == 1))
			{
				this.mIsConnect = true;
			}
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
