// Stand-in for the commercial socket library Dart.PowerTCP.SslSockets, which no registry serves:
// the TCP session with the members that 002's and 003's RemoteXML use, on System.Net.Sockets.
using System;
using System.IO;
using System.Net.Sockets;

namespace Dart.PowerTCP.SslSockets
{
	public enum SecureProtocol
	{
		None
	}

	/// <summary>The part of the caller's buffer that one Receive filled.</summary>
	public class Segment
	{
		public Segment(byte[] buffer, int offset, int count)
		{
			Buffer = buffer;
			Offset = offset;
			Count = count;
		}

		public byte[] Buffer { get; private set; }
		public int Offset { get; private set; }
		public int Count { get; private set; }
	}

	public class Tcp : IDisposable
	{
		private Socket socket;

		public int ConnectTimeout { get; set; }
		public int ReceiveTimeout { get; set; }
		public int SendTimeout { get; set; }
		public bool KeepAlive { get; set; }
		public SecureProtocol SecureProtocol { get; set; }

		/// <summary>Once set, Send and Receive go through this stream instead of the socket.</summary>
		public Stream Stream { get; set; }

		internal Socket Socket
		{
			get
			{
				if (socket == null || !socket.Connected)
					throw new SocketException((int)SocketError.NotConnected);
				return socket;
			}
		}

		public void Connect(string host, int port)
		{
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.ReceiveTimeout = ReceiveTimeout;
			socket.SendTimeout = SendTimeout;
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, KeepAlive);
			IAsyncResult connecting = socket.BeginConnect(host, port, null, null);
			if (ConnectTimeout > 0 && !connecting.AsyncWaitHandle.WaitOne(ConnectTimeout))
			{
				socket.Close();
				throw new SocketException((int)SocketError.TimedOut);
			}
			socket.EndConnect(connecting);
		}

		public void Send(byte[] buffer, int offset, int count, SocketFlags flags)
		{
			if (Stream != null)
				Stream.Write(buffer, offset, count);
			else
				Socket.Send(buffer, offset, count, flags);
		}

		public Segment Receive(byte[] buffer, int offset, int count, SocketFlags flags)
		{
			int read = Stream != null ? Stream.Read(buffer, offset, count) : Socket.Receive(buffer, offset, count, flags);
			if (read == 0 && count > 0)
				throw new SocketException((int)SocketError.ConnectionReset);
			return new Segment(buffer, offset, read);
		}

		public void Close()
		{
			if (Stream != null)
				Stream.Close();
			if (socket != null)
				socket.Close();
			socket = null;
		}

		public void Dispose()
		{
			Close();
		}
	}

	/// <summary>A stream over a Tcp session's connection, usable once the session connects.</summary>
	public class TcpStream : Stream
	{
		private readonly Tcp tcp;

		public TcpStream(Tcp tcp)
		{
			this.tcp = tcp;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

		public override int Read(byte[] buffer, int offset, int count)
		{
			return tcp.Socket.Receive(buffer, offset, count, SocketFlags.None);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int sent = tcp.Socket.Send(buffer, offset, count, SocketFlags.None);
				offset += sent;
				count -= sent;
			}
		}

		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}

	/// <summary>The wrapper that Tcp.Stream takes: hands every call on to the stream it wraps.</summary>
	public class SegmentedStream : Stream
	{
		private readonly Stream inner;

		public SegmentedStream(Stream inner)
		{
			this.inner = inner;
		}

		public override bool CanRead { get { return inner.CanRead; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return inner.CanWrite; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
		public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
		public override void Flush() { inner.Flush(); }
		public override void Close() { inner.Close(); base.Close(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
