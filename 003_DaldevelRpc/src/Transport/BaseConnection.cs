/*
 * Turns outgoing messages into length-prefixed frames and routes incoming frames either to waiting
 * interceptors or to the OnMessage event. Subclasses supply the byte transport through Send,
 * StartConnection and StopConnection, and call HandleDataReceived with one complete frame at a
 * time. A caller that expects a reply registers an interceptor first (handshake, register by
 * interface name, result by call ID), then sends, then blocks on it. HandleMessage completes the
 * matching interceptor or raises OnMessage. Stop completes every pending interceptor with null, so
 * a blocked waiter wakes and sees a null Result.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Utils;

#endregion


namespace Daldevel.Rpc.Transport
{
    /// <summary>
    /// Transport - connection (client side)
    /// </summary>
    abstract class BaseConnection
    {
        public delegate void ConnectionEventHandler(BaseConnection connection);
        /// <summary>
        /// Raised by HandleDisconnection only after Stop has released every pending interceptor.
        /// </summary>
        public event ConnectionEventHandler OnDisconnection;

        public delegate void MessageEventHandler(BaseConnection connection, Message message);
        /// <summary>
        /// Receives each incoming message that no interceptor claimed, including null when the
        /// frame's message type has no known instance.
        /// </summary>
        public event MessageEventHandler OnMessage;

        /// <summary>
        /// Guards all three interceptor slots; the Intercept methods, Stop and HandleMessage all
        /// take it before touching them.
        /// </summary>
        private readonly object interceptorLock = new object();
        /// <summary>
        /// Keyed by interface name and matched against the first interface of an incoming
        /// RegisterMessage; registering a second pending wait for the same name makes
        /// Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<string, MessageInterceptor<RegisterMessage>> registerInterceptors = new Dictionary<string, MessageInterceptor<RegisterMessage>>();
        /// <summary>
        /// Keyed by call ID, so at most one pending wait per ID; the entry is removed when its
        /// result arrives or when Stop runs.
        /// </summary>
        private readonly Dictionary<ushort, MessageInterceptor<ResultMessage>> resultInterceptors = new Dictionary<ushort, MessageInterceptor<ResultMessage>>();
        /// <summary>
        /// A single slot: each InterceptHandshakeMessage call replaces any earlier handshake wait.
        /// </summary>
        private MessageInterceptor<HandshakeMessage> handshakeInterceptor;

        public abstract bool Connected { get; }

        public bool DoClientHandshake()
        {
            // The interceptor is registered before sending, so a fast reply cannot arrive while
            // nothing is waiting for it; the reply is only delivered once the receive loop started
            // by Start is running.
            MessageInterceptor<HandshakeMessage> interceptor = InterceptHandshakeMessage();

            HandshakeMessage handshakeMessage = new HandshakeMessage();
            handshakeMessage.VersionMajor = 1;
            handshakeMessage.RoleFlags = Enums.RoleFlags.Callee | Enums.RoleFlags.Caller;

            Send(handshakeMessage);
            // The timeout is 1,000,000 ms, about 16 min 40 s. A null interceptor means the
            // connection was down, and a null Result means Stop released the wait.
            if (interceptor == null || !interceptor.Wait(1_000_000) || interceptor.Result == null)
            {
                Logger.Error("Handshake failed");
                return false;
            }
            return true;
        }

        public bool DoServerHandshake()
        {
            MessageInterceptor<HandshakeMessage> interceptor = InterceptHandshakeMessage();
            // The interceptor is registered before the receive loop starts, so the client's
            // opening handshake cannot be routed to OnMessage instead.
            Start();

            if (interceptor == null || !interceptor.Wait(1_000_000) || interceptor.Result == null)
            {
                Logger.Error("Handshake failed");
                return false;
            }
            HandshakeMessage handshakeMessage = new HandshakeMessage();
            handshakeMessage.VersionMajor = 1;
            handshakeMessage.RoleFlags = Enums.RoleFlags.Callee | Enums.RoleFlags.Caller;
            // The Response flag marks this handshake as the server's answer to the one just
            // received.
            handshakeMessage.Flags |= Enums.HeaderFlags.Response;

            Send(handshakeMessage);

            return true;
        }

        /// <summary>
        /// Called from the receive loops when reading fails or the loop ends. Exceptions from Stop
        /// are swallowed, and the exception argument is not used.
        /// </summary>
        public void HandleConnectionLost(Exception ex = null)
        {
            try
            {
                Stop();
            }
            catch (Exception e)
            {
                // Explicitly ignored
                return;
            }
            finally
            {
                // Running this in finally raises OnDisconnection even when Stop throws and the
                // catch returns early; HandleDisconnection calls Stop a second time, which the
                // subclasses' null checks tolerate.
                HandleDisconnection();
            }
        }

        public MessageInterceptor<HandshakeMessage> InterceptHandshakeMessage()
        {
            // Null stands for "not connected"; DoClientHandshake and DoServerHandshake treat a
            // null interceptor as a failed handshake.
            if (!Connected)
            {
                return null;
            }

            lock (interceptorLock)
            {
                return handshakeInterceptor = new MessageInterceptor<HandshakeMessage>();
            }
        }

        public MessageInterceptor<RegisterMessage> InterceptRegisterMessage(string interfaceName)
        {
            if (!Connected)
            {
                return null;
            }

            lock (interceptorLock)
            {
                MessageInterceptor<RegisterMessage> interceptor = new MessageInterceptor<RegisterMessage>();
                registerInterceptors.Add(interfaceName, interceptor);

                return interceptor;
            }
        }

        public MessageInterceptor<ResultMessage> InterceptResultMessage(ushort callID)
        {
            if (!Connected)
            {
                return null;
            }

            lock (interceptorLock)
            {
                MessageInterceptor<ResultMessage> interceptor = new MessageInterceptor<ResultMessage>();
                resultInterceptors.Add(callID, interceptor);

                return interceptor;
            }
        }

        public void Send(Message message)
        {
            if (message == null)
            {
                return;
            }

            // Serializes the message, stamps the frame length into its first four bytes and hands
            // the whole buffer to the transport's Send.
            Logger.Trace($"Sending {message}");

            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                CustomBinaryWriter writer = new CustomBinaryWriter(stream);

                message.Serialize(writer);
                writer.EndAllLengthPrefixes();

                data = stream.ToArray();
            }

            // The length counts the whole buffer, header included, because the receive loops read
            // exactly that many bytes counting from the first header byte. For example, a 20-byte
            // buffer carries 20, and the reader reads 4 header bytes and then 16 more.
            byte[] length = BitConverter.GetBytes((uint)data.Length);

            // Overwrites the first four bytes in BitConverter's machine byte order, which is the
            // order the receive loops' BitConverter.ToUInt32 expects.
            for (int i = 0; i < 4; i++)
            {
                data[i] = length[i];
            }

            Send(data, 0, data.Length);
        }

        public void Start() => StartConnection();

        /// <summary>
        /// Closes the transport first, then wakes every waiter with null under the lock and empties
        /// all slots, so later replies for those waits go to OnMessage.
        /// </summary>
        public void Stop()
        {
            StopConnection();

            lock (interceptorLock)
            {
                foreach (var kvp in resultInterceptors)
                {
                    kvp.Value.SetResult(null);
                }

                foreach (var kvp in registerInterceptors)
                {
                    kvp.Value.SetResult(null);
                }

                if (handshakeInterceptor is not null)
                {
                    handshakeInterceptor.SetResult(null);
                }

                resultInterceptors.Clear();
                registerInterceptors.Clear();
                handshakeInterceptor = null;
            }
        }

        /// <summary>
        /// The data must be one complete frame, header included, as assembled by a receive loop.
        /// </summary>
        protected void HandleDataReceived(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                CustomBinaryReader reader = new CustomBinaryReader(stream);

                ISerializable sObject = ReadMessage(reader);
                HandleMessage(sObject as Message);
            }
        }

        protected void HandleDisconnection()
        {
            Stop();
            OnDisconnection?.Invoke(this);
        }

        protected abstract void Send(byte[] data, int offset, int length);

        protected abstract void StartConnection();

        protected abstract void StopConnection();

        private void HandleMessage(Message message)
        {
            Logger.Trace($"Received {message}");

            // One lock covers lookup, removal and completion, so a reply cannot race with Stop or
            // with a new registration for the same key.
            lock (interceptorLock)
            {
                if (message is ResultMessage resultMessage)
                {
                    if (resultInterceptors.TryGetValue(resultMessage.CallID, out MessageInterceptor<ResultMessage> interceptor))
                    {
                        // The entry is removed before completion, so each result completes exactly
                        // one waiter once.
                        resultInterceptors.Remove(resultMessage.CallID);
                        interceptor.SetResult(resultMessage);
                        return;
                    }
                    else
                    {
                        Logger.Error($"Received a result for a call with no interceptor (callID = {resultMessage.CallID})");
                    }
                }
                else if (message is RegisterMessage regiterMessage)
                {
                    // Only the first interface in the message is used as the key.
                    if (registerInterceptors.TryGetValue(regiterMessage.Interfaces[0].Name, out MessageInterceptor<RegisterMessage> interceptor))
                    {
                        registerInterceptors.Remove(regiterMessage.Interfaces[0].Name);
                        interceptor.SetResult(regiterMessage);
                        return;
                    }
                }
                else if (message is HandshakeMessage handshakeMessage)
                {
                    if (handshakeInterceptor is not null)
                    {
                        handshakeInterceptor.SetResult(handshakeMessage);
                        handshakeInterceptor = null;
                        return;
                    }
                }
            }

            // Raised outside the lock, so a slow handler does not hold up other threads that
            // register or complete interceptors.
            OnMessage?.Invoke(this, message);
        }

        private static ISerializable ReadMessage(CustomBinaryReader reader)
        {
            // Peeks at the 4-byte length, 1-byte type and the following 3 header bytes, then
            // rewinds so Deserialize sees the frame from its start.
            long start = reader.BaseStream.Position;

            uint length = reader.ReadUInt32();
            byte type = reader.ReadByte();
            reader.ReadByte();
            reader.ReadUInt16();
            reader.BaseStream.Seek(start, SeekOrigin.Begin);

            ISerializable serializableObject = ((Enums.MessageType)type).CreateInstance();

            // Skip unknown message
            if (serializableObject is null)
            {
                // The stream is back at the frame start here, so seeking forward by the full
                // length skips the whole frame; the caller then gets null.
                reader.BaseStream.Seek(length, SeekOrigin.Current);

                return null;
            }

            serializableObject.Deserialize(reader);

            return serializableObject;
        }

        /// <summary>
        /// Wraps a TaskCompletionSource that a waiting thread blocks on and HandleMessage or Stop
        /// completes, with null standing for "released without a reply".
        /// </summary>
        public class MessageInterceptor<T> where T : Message
        {
            private readonly TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();

            /// <summary>
            /// Blocks until SetResult has been called; call it only after Wait returned true.
            /// </summary>
            public T Result => tcs.Task.Result;

            public bool Wait(int timeout = 1_000_000)
            {
                return tcs.Task.Wait(timeout);
            }

            public Task<bool> WaitAsync(int timeout = 1_000_000)
            {
                // Runs the blocking wait on a thread-pool thread and yields false on timeout.
                return Task.Run(() => tcs.Task.Wait(timeout));
            }

            internal void SetResult(T result)
            {
                // TaskCompletionSource.SetResult throws if the task was already completed, so each
                // interceptor may be completed only once.
                tcs.SetResult(result);
            }
        }
    }
}
