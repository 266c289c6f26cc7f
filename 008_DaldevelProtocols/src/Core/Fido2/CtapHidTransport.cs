/*
 * Carries CTAPHID messages to and from a FIDO HID device over a HidSharp stream. Each message is
 * split into an initial packet and numbered continuation packets, and replies are reassembled the
 * same way. InitializeAsync must run first: it sends INIT on the broadcast channel and stores the
 * channel the device assigns, which the public SendCommandAsync then uses. A semaphore makes each
 * write-then-read exchange exclusive, and the per-call timeout covers only the wait for the reply.
 */
using System;
using System.Buffers.Binary;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core.Fido2;

internal class CtapHidTransport : IDisposable
{
	private const uint BroadcastChannel = 0xFFFFFFFF;
	private const int DefaultTimeoutMs = 7500;
	private const int InitNonceLength = 8;

	private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
	
	private uint _channelId;
	private readonly HidSharp.HidDevice _device;
	private bool _disposed;
	private readonly int _inFrameSize;
	private readonly int _inPacketSize;
	private readonly int _outFrameSize;
	private readonly int _outPacketSize;
	private readonly Upper _upper;
	private readonly HidSharp.HidStream _stream;

	internal CtapHidTransport(HidSharp.HidDevice device, Upper upper)
	{
		_upper = upper;
		_device = device;
		try
		{
			_stream = _device.Open();
			_outFrameSize = _device.GetMaxOutputReportLength();
			// An odd report length leaves one leading byte outside the packet. For example, a
			// 65-byte report gives a 64-byte packet starting at offset 1. Both the read and write
			// paths use frame size minus packet size as that offset.
			_outPacketSize = _outFrameSize & ~1; // Round down to even for packets
			_inFrameSize = _device.GetMaxInputReportLength();
			_inPacketSize = _inFrameSize & ~1; // Round down to even for packets
		}
		catch (Exception ex)
		{
			_upper.LogMessage($"Failed to open HID device: {ex.Message}");
			throw;
		}
	}

	public void Dispose()
	{
		if (_disposed)
		{
			return;
		}

		_disposed = true;
		_stream?.Dispose();
		_lock?.Dispose();
	}

	public async Task InitializeAsync(CancellationToken cancellationToken = default)
	{
		var nonce = new byte[InitNonceLength];
		Random.Shared.NextBytes(nonce);

		var response = await SendCommandAsync(BroadcastChannel, CtapHidCommand.Init, nonce, DefaultTimeoutMs, cancellationToken).ConfigureAwait(false);

		// The reply must hold at least 17 bytes, but only the echoed 8-byte nonce and the
		// big-endian 4-byte channel id that follows it are read here.
		if (response.Length < 17)
		{
			throw new Exception("INIT response too short");
		}

		// Comparing the echoed nonce ties the broadcast reply to this particular request.
		if (!response.AsSpan(0, InitNonceLength).SequenceEqual(nonce))
		{
			throw new Exception("INIT nonce mismatch");
		}
		_channelId = BinaryPrimitives.ReadUInt32BigEndian(response.AsSpan(InitNonceLength));
	}

	/// <summary>
	/// Returns the command byte of the first non-keepalive packet and a payload whose size comes
	/// from that packet's 16-bit length field. With 64-byte packets, the first packet carries 57
	/// bytes and each continuation carries 59. A 200-byte payload therefore arrives as 57 + 59 + 59
	/// + 25 bytes, with sequence numbers 0, 1 and 2.
	/// </summary>
	private async Task<(byte Command, byte[] Data)> ReadFramedDataAsync(uint expectedChannelId, CancellationToken cancellationToken)
	{
		var packet = await ReadPacketAsync(cancellationToken).ConfigureAwait(false);

		var channel = BinaryPrimitives.ReadUInt32BigEndian(packet.Span);
		var command = packet.Span[4];
		var totalLength = BinaryPrimitives.ReadUInt16BigEndian(packet.Span[5..]);

		// Filter out KEEPALIVE (0xBB) responses
		while (command == (byte)CtapHidCommand.Keepalive)
		{
			packet = await ReadPacketAsync(cancellationToken).ConfigureAwait(false);
			channel = BinaryPrimitives.ReadUInt32BigEndian(packet.Span);
			command = packet.Span[4];
			totalLength = BinaryPrimitives.ReadUInt16BigEndian(packet.Span[5..]);
		}

		// The channel is checked only after keepalive packets have been skipped, so keepalives are
		// dropped whatever channel they name.
		if (channel != expectedChannelId)
		{
			throw new Exception($"Channel ID mismatch: expected 0x{expectedChannelId:X8}, got 0x{channel:X8}");
		}

		// First packet contains header (4 channel + 1 cmd + 2 length = 7 bytes)
		var initialDataSize = _inPacketSize - 7;
		// Continuation packets contain (4 channel + 1 seq = 5 bytes header)
		var continuationDataSize = _inPacketSize - 5;

		var result = new byte[totalLength];
		var bytesToCopy = Math.Min(initialDataSize, totalLength);
		packet.Span.Slice(7, bytesToCopy).CopyTo(result);
		var received = bytesToCopy;

		var expectedSeq = (byte)0;

		// A continuation packet from another channel, or one out of sequence order, aborts the
		// whole read with an exception.
		while (received < totalLength)
		{
			packet = await ReadPacketAsync(cancellationToken).ConfigureAwait(false);

			channel = BinaryPrimitives.ReadUInt32BigEndian(packet.Span);
			var seq = packet.Span[4];

			if (channel != expectedChannelId)
			{
				throw new Exception("Channel ID mismatch in continuation");
			}

			if (seq != expectedSeq)
			{
				throw new Exception($"Sequence mismatch: expected {expectedSeq}, got {seq}");
			}

			bytesToCopy = Math.Min(continuationDataSize, totalLength - received);
			packet.Span.Slice(5, bytesToCopy).CopyTo(result.AsSpan(received));
			received += bytesToCopy;
			expectedSeq++;
		}

		return (command, result);
	}

	private async Task<Memory<byte>> ReadPacketAsync(CancellationToken cancellationToken)
	{
		// Each read fills one whole input report, and the returned memory starts past the leading
		// offset byte when the report length is odd.
		var packet = new byte[_inFrameSize]; // Use input report size for buffer

		try
		{
			await _stream.ReadExactlyAsync(packet, cancellationToken).ConfigureAwait(false);
			return packet.AsMemory(_inFrameSize - _inPacketSize);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			throw;
		}
	}

	public async Task<byte[]> SendCommandAsync(CtapHidCommand command, ReadOnlyMemory<byte> data, 
		int timeoutMs = DefaultTimeoutMs, CancellationToken cancellationToken = default)
	{
		// Zero means InitializeAsync has not stored a channel yet.
		if (_channelId == 0)
		{
			throw new InvalidOperationException("Channel not initialized. Call InitializeAsync first.");
		}

		return await SendCommandAsync(_channelId, command, data, timeoutMs, cancellationToken).ConfigureAwait(false);
	}

	private async Task<byte[]> SendCommandAsync(uint channelId, CtapHidCommand command, 
		ReadOnlyMemory<byte> data, int timeoutMs, CancellationToken cancellationToken)
	{
		// Holding the lock across both the write and the read keeps another call's packets from
		// interleaving with this exchange on the shared stream.
		await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			await WriteFramedDataAsync(channelId, (byte)command, data, cancellationToken).ConfigureAwait(false);
			
			// The timeout starts only after the request is written. A cancellation that the
			// caller's token did not request is reported as TimeoutException.
			using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			cts.CancelAfter(timeoutMs);

			try
			{
				var (responseCommand, responseData) = await ReadFramedDataAsync(channelId, cts.Token).ConfigureAwait(false);

				// Check for error response
				if (responseCommand == (byte)CtapHidCommand.Error)
				{
					// An ERROR reply with an empty payload is reported as CtapErrorCode.Other.
					var errorCode = responseData.Length > 0 ? responseData[0] : (byte)CtapErrorCode.Other;
					throw new Exception($"CTAPHID error: {(CtapErrorCode)errorCode}");
				}

				return responseData;
			}
			catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
			{
				throw new TimeoutException($"Device operation timed out after {timeoutMs}ms");
			}
		}
		finally
		{
			_lock.Release();
		}
	}

	private async Task WriteFramedDataAsync(uint channelId, byte command, ReadOnlyMemory<byte> data, CancellationToken cancellationToken)
	{
		var totalLength = data.Length;

		// First packet: 4 bytes channel + 1 byte command + 2 bytes length + data
		var initialDataSize = _outPacketSize - 7;
		// Continuation packets: 4 bytes channel + 1 byte sequence + data
		var continuationDataSize = _outPacketSize - 5;

		var buffer = new byte[_outFrameSize];
		var packet = buffer.AsMemory(_outFrameSize - _outPacketSize);
		BinaryPrimitives.WriteUInt32BigEndian(packet.Span, channelId);
		
		// The initial packet sets the top bit of the command byte, while continuation packets put
		// a sequence number in that position instead.
		packet.Span[4] = (byte)(command | 0x80); // Set high bit for command

		BinaryPrimitives.WriteUInt16BigEndian(packet.Span[5..], (ushort)totalLength);

		// Empty data sends a single packet with a length of 0 and no continuations.
		var bytesToCopy = Math.Min(initialDataSize, totalLength);
		data.Span[..bytesToCopy].CopyTo(packet.Span[7..]);
		await WritePacketAsync(buffer, cancellationToken).ConfigureAwait(false);

		var sent = bytesToCopy;
		var sequence = (byte)0;

		while (sent < totalLength)
		{
			// Clearing the reused buffer zero-pads the tail of a shorter final packet instead of
			// leaving bytes from the previous packet.
			Array.Clear(buffer);

			BinaryPrimitives.WriteUInt32BigEndian(packet.Span, channelId);
			packet.Span[4] = sequence++;

			bytesToCopy = Math.Min(continuationDataSize, totalLength - sent);
			data.Span.Slice(sent, bytesToCopy).CopyTo(packet.Span[5..]);

			await WritePacketAsync(buffer, cancellationToken).ConfigureAwait(false);
			sent += bytesToCopy;
		}
	}

	private async Task WritePacketAsync(byte[] packet, CancellationToken cancellationToken)
	{
		try
		{
			await _stream.WriteAsync(packet.AsMemory(), cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			throw new Exception("Failed to write to device", ex);
		}
	}
}
