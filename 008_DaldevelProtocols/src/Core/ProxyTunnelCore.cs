/*
 * Forwards a local port through a proxy. It listens on the local host and port, and for each
 * accepted client opens a new proxy connection of the configured type to the remote host and port,
 * then copies bytes both ways. DoSessionAsync starts one listener per resolved IPv4 and IPv6
 * address and checks with a test connection that the remote is reachable. It then reports
 * Connected and waits for cancellation. Listen loops and tunnels run unawaited and end through
 * upper.Cancel, which a failed test also triggers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core;

/// <summary>
/// ProxyTunnel
/// </summary>
internal class ProxyTunnelCore
{
	public int LocalPort { get; private set; }

	private readonly Upper upper;

	/// <summary>
	/// Builds a fresh, unconnected proxy connection over a new TcpConnection for each use; an
	/// unsupported type throws NotImplementedException.
	/// </summary>
	private Connection ConnectionNew()
	{
		ProxyType ptype = (ProxyType)(int)upper.Value(CommonProperty.PROXY_TYPE);

		Connection conn;

		switch (ptype)
		{
			case ProxyType.PROXY_TYPE_SOCKS4:
				conn = new ProxySocks4(new TcpConnection(), upper, false);
				break;

			case ProxyType.PROXY_TYPE_SOCKS4A:
				conn = new ProxySocks4(new TcpConnection(), upper, true);
				break;

			case ProxyType.PROXY_TYPE_SOCKS5:
				conn = new ProxySocks5(new TcpConnection(), upper);
				break;

			case ProxyType.PROXY_TYPE_HTTP:
				conn = new ProxyHttp(new TcpConnection(), upper);
				break;

			case ProxyType.PROXY_TYPE_SSH:
				conn = new ProxySsh(new TcpConnection(), upper);
				break;

			default:
				throw new NotImplementedException();
		}

		return conn;
	}

	public ProxyTunnelCore(Upper upper)
	{
		this.upper = upper;
	}

	public async Task DoSessionAsync()
	{ 
		try
		{
			if (upper.VerboseLevel > 0)
			{
				upper.LogVerbose($"Starting ProxyTunnel, verbose level: {upper.VerboseLevel}");
			}

			LocalPort = (int)upper.Value(CommonProperty.LOCAL_PORT);
 
			string localHost = upper.String(CommonProperty.LOCAL_HOST)!;

			if (string.IsNullOrEmpty(localHost))
			{
				throw new FailException(CompletionCode.FAIL_INVALID_ARG);
			}

			var sourceAddresses = await localHost.GetIPAddressPairAsync();

			if (sourceAddresses.v4 is not null)
			{
				TcpListener listener = new TcpListener();

				listener.Listen(new IPEndPoint(sourceAddresses.v4, LocalPort));

				// With port 0 the system picks a free port; it is read back so the IPv6 listener
				// binds the same number and LocalPort reports it.
				if (LocalPort == 0)
				{
					if (listener.GetSocket()?.LocalEndPoint is IPEndPoint endpoint)
					{
						LocalPort = endpoint.Port;
					}
				}

				// The listen loop is not awaited; it runs until an exception ends it.
				_ = DoTunnelListenLoopAsync(listener, upper);
			}

			if (sourceAddresses.v6 is not null)
			{
				TcpListener listener = new TcpListener();

				listener.Listen(new IPEndPoint(sourceAddresses.v6, LocalPort));

				if (LocalPort == 0)
				{
					if (listener.GetSocket()?.LocalEndPoint is IPEndPoint endpoint)
					{
						LocalPort = endpoint.Port;
					}
				}

				_ = DoTunnelListenLoopAsync(listener, upper);
			}

			int remotePort = (int)upper.Value(CommonProperty.PORT);

			string remoteHost = upper.String(CommonProperty.HOST_NAME)!;

			if (string.IsNullOrEmpty(remoteHost))
			{
				throw new FailException(CompletionCode.FAIL_INVALID_ARG);
			}

			try
			{
				// Make sure we can reach the host
				Connection test = ConnectionNew();

				await test.ConnectAsync(remoteHost, remotePort, NetworkFamilyHint.IPV_ANY, upper.Cancel.Token);
				// The test connection is only opened and then sent EOF; no payload is sent.
				await test.SendEofAsync(upper.Cancel.Token);
			}
			catch (Exception e)
			{
				if (upper.VerboseLevel > 0)
				{
					upper.LogVerbose($"Test connection failed: {e.Message}");
				}

				// A failed test is reported, cancellation stops any listen loops already started,
				// and the rethrow ends the session after the finally reports Disconnected.
				upper.SendResult(e);
				upper.Cancel.Cancel();
				throw;
			}

			upper.Connected();

			// The session stays up until something cancels upper.Cancel.
			await upper.WaitCancelAsync();
		}
		finally
		{
			upper.Disconnected();
		}
	}

	private static async Task DoTunnelAsync(Connection local, Connection proxy, Upper upper)
	{
		Task inTask = DoTunnelInLoopAsync(local, proxy, upper);
		Task outTask = DoTunnelOutLoopAsync(local, proxy, upper);

		try
		{
			// Both directions must finish before the sockets are closed, so a half-closed tunnel
			// still drains the other way.
			await Task.WhenAll([ inTask, outTask ]);
		}
		catch
		{
			// Only faulted directions are logged; a cancelled one is not.
			if (inTask.IsFaulted)
			{
				upper.LogMessage($"Error tunnelling data from server to local: {inTask.Exception.Message}");
			}

			if (outTask.IsFaulted)
			{
				upper.LogMessage($"Error tunnelling data from local to server: {outTask.Exception.Message}");
			}
		}

		upper.LogMessage($"Closed tunnel: {local.GetPeerEndpoint()}|{proxy.GetPeerEndpoint()}");
		local.Close();
		proxy.Close();
	}

	private static async Task DoTunnelInLoopAsync(Connection local, Connection proxy, Upper upper)
	{
		byte[] buffer = new byte[4000];

		while (true)
		{
			// A zero-byte read is end of stream, passed on as EOF to the local side while the
			// other direction keeps running.
			int nbytes = await proxy.Stream.ReadAsync(buffer, upper.Cancel.Token);

			if (nbytes == 0)
			{
				await local.SendEofAsync(upper.Cancel.Token);
				break;
			}

			await local.Stream.WriteAsync(buffer.AsMemory(0, nbytes), upper.Cancel.Token);
		}
	}

	private async Task DoTunnelListenLoopAsync(Listener listener, Upper upper)
	{
		try
		{
			int port = (int)upper.Value(CommonProperty.PORT);

			string host = upper.String(CommonProperty.HOST_NAME)!;

			if (string.IsNullOrEmpty(host))
			{
				upper.LogMessage("No host provided");
				return;
			}

			if (!listener.Connected)
			{
				upper.LogMessage("tunnel listener must be listening");
				return;
			}

			while (!upper.Cancel.IsCancellationRequested)
			{
				// Each client gets its own proxy connection, and its tunnel runs unawaited so the
				// loop can accept the next client at once.
				Connection local = await listener.AcceptAsync(upper.Cancel.Token);

				upper.LogMessage($"New connection from: {local.GetPeerEndpoint()}");

				try
				{
					Connection proxy = ConnectionNew();

					await proxy.ConnectAsync(host, port, NetworkFamilyHint.IPV_ANY, upper.Cancel.Token);

					_ = DoTunnelAsync(local, proxy, upper);
				}
				catch (Exception e)
				{
					upper.LogMessage($"Failed creating tunnel: {e.Message}");
					// If the proxy connection fails, only that client is dropped and the loop
					// keeps accepting.
					local.Close();
				}
			}
		}
		catch (Exception e)
		{
			// Any exception ends listening and is logged only at verbose level above 2.
			if (upper.VerboseLevel > 2)
			{
				upper.LogMessage($"Tunnel listen loop: {e.Message}");
			}
		}
		finally
		{
			if (listener.GetSocket()?.LocalEndPoint is EndPoint endpoint)
			{
				upper.LogMessage($"Stopped listening on: {endpoint}");
			}

			listener.Close();
		}
	}

	private static async Task DoTunnelOutLoopAsync(Connection local, Connection proxy, Upper upper)
	{
		byte[] buffer = new byte[4000];

		while (true)
		{
			// Same copy loop as DoTunnelInLoopAsync in the other direction, forwarding EOF to the
			// proxy.
			int nbytes = await local.Stream.ReadAsync(buffer, upper.Cancel.Token);

			if (nbytes == 0)
			{
				await proxy.SendEofAsync(upper.Cancel.Token);
				break;
			}

			await proxy.Stream.WriteAsync(buffer.AsMemory(0, nbytes), upper.Cancel.Token);
		}
	}
}
