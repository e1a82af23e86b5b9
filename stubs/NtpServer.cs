// Stands in for the internet NTP server: answers each client request on 127.0.0.1 with this machine's UTC time.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class NtpServer
{
	private static readonly DateTime epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private UdpClient udp;
	private Thread thread;
	private volatile bool stopped;

	// 実際に待ち受けているポート
	public int Port { get; private set; }

	// port 0 は空いている任意のポート
	public NtpServer(int port)
	{
		udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
		Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
		thread = new Thread(Run);
		thread.IsBackground = true;
		thread.Start();
	}

	private void Run()
	{
		while (!stopped) {
			IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
			byte[] request;
			try {
				request = udp.Receive(ref client);
			} catch (Exception) {
				if (stopped) return;
				continue;
			}
			// クライアント要求 (mode 3) だけに答える
			if (request.Length < 48 || (request[0] & 7) != 3) continue;

			byte[] reply = new byte[48];
			reply[0] = (byte)((request[0] & 0x38) | 4);	// LI 0, 要求と同じ版, mode 4 (server)
			reply[1] = 1;									// stratum 1
			Array.Copy(request, 40, reply, 24, 8);			// originate = 要求の transmit
			DateTime now = DateTime.UtcNow;
			// The receive and transmit stamps are the same instant, and the reference fields stay
			// zero, unlike a real stratum 1 server.
			WriteTimestamp(reply, 32, now);					// receive
			WriteTimestamp(reply, 40, now);					// transmit
			try {
				udp.Send(reply, reply.Length, client);
			} catch (Exception) {
				if (stopped) return;
			}
		}
	}

	// 1900年からの秒と小数部を big-endian で書く
	private static void WriteTimestamp(byte[] data, int offset, DateTime utc)
	{
		long ticks = (utc - epoch).Ticks;
		uint seconds = (uint)(ticks / TimeSpan.TicksPerSecond);
		uint fraction = (uint)((ticks % TimeSpan.TicksPerSecond) * 0x100000000L / TimeSpan.TicksPerSecond);
		for (int i = 0; i < 4; i++) {
			data[offset + i] = (byte)(seconds >> (24 - 8 * i));
			data[offset + 4 + i] = (byte)(fraction >> (24 - 8 * i));
		}
	}

	public void Stop()
	{
		stopped = true;
		udp.Close();
		thread.Join(1000);
	}
}
