// Stand-in for the native half of hio_pc: the CTR host IO library (CCTRHostIO and the module's
// native functions) and the C runtime calls. There is no development unit here, so a serial channel
// N is a TCP connection on 127.0.0.1, port CTR_HIO_PORT (default 8000) + N, whose client plays the
// unit, and shared memory channel N is the file smem<N> in the folder CTR_HIO_DIR (default the
// temp folder), which the unit's side creates with the size it offers. A negative result is failure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

/// <summary>
/// The native host IO object; the stand-in keeps its channels in Module1, keyed by its address.
/// </summary>
public struct CCTRHostIO
{
}

public static unsafe class Module1
{
	private class Channel
	{
		public TcpListener Listener;

		public TcpClient Client;

		public string Path;
	}

	private static readonly Dictionary<(IntPtr, int), Channel> mChannels = new Dictionary<(IntPtr, int), Channel>();

	private static Channel Find(CCTRHostIO* hio, int ch)
	{
		lock (mChannels)
		{
			mChannels.TryGetValue(((IntPtr)hio, ch), out var channel);
			return channel;
		}
	}

	private static Channel Remove(CCTRHostIO* hio, int ch)
	{
		lock (mChannels)
		{
			Channel channel = Find(hio, ch);
			mChannels.Remove(((IntPtr)hio, ch));
			return channel;
		}
	}

	private static int Add(CCTRHostIO* hio, int ch, Channel channel)
	{
		lock (mChannels)
		{
			mChannels[((IntPtr)hio, ch)] = channel;
		}
		return 0;
	}

	private static string Setting(string name, string fallback)
	{
		return Environment.GetEnvironmentVariable(name) ?? fallback;
	}

	public static void* @new(uint size)
	{
		return (void*)Marshal.AllocHGlobal((int)size);
	}

	public static void delete(void* p)
	{
		Marshal.FreeHGlobal((IntPtr)p);
	}

	public static void memcpy(void* dst, void* src, uint size)
	{
		Buffer.MemoryCopy(src, dst, size, size);
	}

	internal static void CopyAssign(std.NativeAssigner* destination, std.NativeAssigner* source)
	{
		*destination = *source;
	}

	internal static void MoveAssign(std.NativeMover* destination, std.NativeMover* source)
	{
		*destination = *source;
	}

	/// <summary>Opens serial channel ch: listens for the unit on its port.</summary>
	public static int OpenChannel(CCTRHostIO* hio, int ch)
	{
		var listener = new TcpListener(IPAddress.Loopback, int.Parse(Setting("CTR_HIO_PORT", "8000")) + ch);
		try
		{
			listener.Start();
		}
		catch (SocketException)
		{
			return -1;
		}
		return Add(hio, ch, new Channel { Listener = listener });
	}

	/// <summary>Returns 1 once the unit has connected, accepting it without blocking.</summary>
	public static int GetConnectState(CCTRHostIO* hio, int ch, int attr)
	{
		Channel channel = Find(hio, ch);
		if (channel == null)
		{
			return -1;
		}
		if (channel.Client == null && channel.Listener.Pending())
		{
			channel.Client = channel.Listener.AcceptTcpClient();
		}
		return channel.Client != null ? 1 : 0;
	}

	public static int GetReadableSize(CCTRHostIO* hio, int ch, int attr)
	{
		try
		{
			return Find(hio, ch).Client.Available;
		}
		catch (Exception)
		{
			return -1;
		}
	}

	public static int Read(CCTRHostIO* hio, int ch, void* buf, int size, int attr)
	{
		try
		{
			byte[] data = new byte[size];
			int read = Find(hio, ch).Client.GetStream().Read(data, 0, size);
			Marshal.Copy(data, 0, (IntPtr)buf, read);
			return read;
		}
		catch (Exception)
		{
			return -1;
		}
	}

	public static int Write(CCTRHostIO* hio, int ch, void* buf, int size, int attr)
	{
		try
		{
			byte[] data = new byte[size];
			Marshal.Copy((IntPtr)buf, data, 0, size);
			Find(hio, ch).Client.GetStream().Write(data, 0, size);
			return size;
		}
		catch (Exception)
		{
			return -1;
		}
	}

	public static int Flush(CCTRHostIO* hio, int ch)
	{
		return Find(hio, ch) != null ? 0 : -1;
	}

	/// <summary>Drops the unit's connection; the channel keeps listening.</summary>
	public static int Disconnect(CCTRHostIO* hio, int ch)
	{
		Channel channel = Find(hio, ch);
		channel?.Client?.Close();
		return channel != null ? 0 : -1;
	}

	public static int CloseChannel(CCTRHostIO* hio, int ch)
	{
		Channel channel = Remove(hio, ch);
		if (channel == null)
		{
			return -1;
		}
		channel.Client?.Close();
		channel.Listener.Stop();
		return 0;
	}

	/// <summary>Opens shared memory channel ch; fails while the unit has not offered it.</summary>
	public static int OpenSharedMemory(CCTRHostIO* hio, int ch)
	{
		string path = System.IO.Path.Combine(Setting("CTR_HIO_DIR", System.IO.Path.GetTempPath()), "smem" + ch);
		return File.Exists(path) ? Add(hio, ch, new Channel { Path = path }) : -1;
	}

	public static int CloseSharedMemory(CCTRHostIO* hio, int ch)
	{
		return Remove(hio, ch) != null ? 0 : -1;
	}

	public static int GetSharedMemorySize(CCTRHostIO* hio, int ch)
	{
		Channel channel = Find(hio, ch);
		return channel != null ? (int)new FileInfo(channel.Path).Length : -1;
	}

	public static int ReadSharedMemory(CCTRHostIO* hio, int ch, int ofs, void* buf, int size)
	{
		return Transfer(hio, ch, ofs, buf, size, false);
	}

	public static int WriteSharedMemory(CCTRHostIO* hio, int ch, int ofs, void* buf, int size)
	{
		return Transfer(hio, ch, ofs, buf, size, true);
	}

	private static int Transfer(CCTRHostIO* hio, int ch, int ofs, void* buf, int size, bool write)
	{
		try
		{
			using (var file = new FileStream(Find(hio, ch).Path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
			{
				byte[] data = new byte[size];
				file.Position = ofs;
				if (write)
				{
					Marshal.Copy((IntPtr)buf, data, 0, size);
					file.Write(data, 0, size);
					return size;
				}
				int read = file.Read(data, 0, size);
				Marshal.Copy(data, 0, (IntPtr)buf, read);
				return read;
			}
		}
		catch (Exception)
		{
			return -1;
		}
	}
}
