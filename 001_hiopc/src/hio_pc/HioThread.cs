/*
 * Does one read of a Hio channel on a worker thread. The handle, the buffer and the size pointer
 * belong to the Hio that created it, so ReleaseResources frees nothing. ReadThread polls until
 * data is readable, reads at most the buffer size, and stores the result through mReadSize for
 * Hio.Read to see.
 */
using System;
using System.Runtime.InteropServices;

namespace hio_pc
{
	public class HioThread : IDisposable
	{
		private unsafe CCTRHostIO* mHostIO;

		private int mReadCH;

		private unsafe sbyte* mReadBuf;

		private int mReadBufSize;

		private unsafe int* mReadSize;

		public unsafe HioThread(CCTRHostIO* hio, int read_ch, sbyte* read_buf, int buf_size, int* recv_size)
		{
			this.mHostIO = hio;
			this.mReadCH = read_ch;
			this.mReadBuf = read_buf;
			this.mReadBufSize = buf_size;
			this.mReadSize = recv_size;
		}

		private void ReleaseResources()
		{
		}

		public unsafe void ReadThread()
		{
			int size;
			do
			{
				// Keeps looping until Module1.GetReadableSize returns nonzero. That value, capped at
				// the buffer size, becomes the length passed to Module1.Read.
				size = Module1.GetReadableSize(this.mHostIO, this.mReadCH, 0);
			}
			while (size == 0);
			// Caps the request at the buffer size that Hio passed in.
			if (size > this.mReadBufSize)
			{
				size = this.mReadBufSize;
			}
			size = Module1.Read(this.mHostIO, this.mReadCH, this.mReadBuf, size, 0);
			*this.mReadSize = size;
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
