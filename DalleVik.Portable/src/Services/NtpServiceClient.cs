/*
 * Gets the current time from a network time server. It sends one 48-byte UDP request to the
 * configured host and port and parses the 48-byte reply. The send goes through
 * SocketAsyncEventArgs, whose completion handler does a blocking receive on the same socket and
 * fills the completion source that the public method awaits under a timeout. That completion
 * source is created once per instance and shared by every call.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
	public class NtpServiceClient
	{
		#region Fields

		private readonly TaskCompletionSource<DateTime> resultCompletionSource;

		#endregion Fields

		public NtpServiceClient()
		{
			resultCompletionSource = new TaskCompletionSource<DateTime>();
		}

		public async Task<DateTime> GetNetworkTimeAsync()
		{
			// Waits five seconds by default; the int overload takes milliseconds.
			return await GetNetworkTimeAsync(TimeSpan.FromSeconds(5));
		}

		public async Task<DateTime> GetNetworkTimeAsync(int timeoutMs)
		{
			return await GetNetworkTimeAsync(TimeSpan.FromMilliseconds(timeoutMs));
		}

		public async Task<DateTime> GetNetworkTimeAsync(TimeSpan timeout)
		{
			var data = new byte[48];
			data[0] = 0x1B;

			// Uses the first address from a synchronous DNS lookup, which runs before the timeout
			// starts counting.
			var networkEndpoint = new IPEndPoint(Dns.GetHostEntry(AppConfig.NtpHost).AddressList[0], AppConfig.NtpPort);

			using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			using (var ct = new CancellationTokenSource(timeout))
			{
				// stops waiting for the task to complete. Does not cancel the underlying operation
				ct.Token.Register(() => resultCompletionSource.TrySetCanceled());

				var connectArgs = new SocketAsyncEventArgs { RemoteEndPoint = networkEndpoint };
				connectArgs.SetBuffer(data, 0, data.Length);
				connectArgs.Completed += ConnectArgs_Completed;
				// A send that completes at once raises no Completed event, so the reply is then awaited here.
				if (!socket.SendToAsync(connectArgs))
					_ = Task.Run(() => ConnectArgs_Completed(socket, connectArgs));

				// On timeout this await throws TaskCanceledException; a receive error is rethrown
				// here instead.
				return await resultCompletionSource.Task;
			}
		}

		// ParseNetworkTime reads the transmit timestamp of the (ntp) response packet and determines its
		// UTC system time.
		public static DateTime ParseNetworkTime(byte[] ntpData)
		{
			const byte offsetTransmitTime = 40;
			ulong intPart = (ulong)ntpData[offsetTransmitTime] << 24 | (ulong)ntpData[offsetTransmitTime + 1] << 16 | (ulong)ntpData[offsetTransmitTime + 2] << 8 | ntpData[offsetTransmitTime + 3];
			ulong fractPart = (ulong)ntpData[offsetTransmitTime + 4] << 24 | (ulong)ntpData[offsetTransmitTime + 5] << 16 | (ulong)ntpData[offsetTransmitTime + 6] << 8 | ntpData[offsetTransmitTime + 7];

			// The integer part counts seconds and the fraction counts 1/2^32 seconds: intPart 1
			// with fractPart 0x80000000 gives 1000 + 500 = 1500 ms past the base date.
			var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
			var networkDateTime = (new DateTime(1900, 1, 1)).AddMilliseconds((long)milliseconds);

			return networkDateTime;
		}

		private void ConnectArgs_Completed(object sender, SocketAsyncEventArgs e)
		{
			try
			{
				// If sender is not a Socket, nothing is set and the caller waits until the
				// timeout.
				if (sender is Socket socket)
				{
					byte[] receivedBytes = new byte[48];
					// Blocks until a datagram arrives and keeps at most 48 bytes of it.
					socket.Receive(receivedBytes);

					resultCompletionSource.TrySetResult(ParseNetworkTime(receivedBytes));
				}
			}
			catch (Exception ex)
			{
				resultCompletionSource.TrySetException(ex);
			}
		}
	}
}
