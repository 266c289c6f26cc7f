/*
 * Shared base for RPC endpoints, acting both as caller through proxies and as callee for
 * registered objects. Proxy calls enter HandleProxyCallback, which maps names to IDs through the
 * interfaces collection, sends a CallMessage on the first connection and blocks on an interceptor
 * for the ResultMessage. Incoming CallMessages enter HandleCallMessage, which finds the target in
 * callees, invokes it on a worker task and always sends a reply. GetProxyInterface keeps the
 * interfaces collection filled, delegating to ResolveProxyInterface in the subclass when a type is
 * unknown. Failures are reported through OnError rather than thrown, and return the method's
 * default value.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq;

using System.Text;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Misc;
using Daldevel.Rpc.Proxy;
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Structures;
using Daldevel.Rpc.Transport;
using Daldevel.Rpc.Utils;

namespace Daldevel.Rpc.Rpc
{
    public abstract class Peer : IProxyCallbackHandler, ICalleeManager
    {
        public event ErrorEventHandler OnError;

        /// <summary>
        /// Proxy creation is refused unless this is Duplex.
        /// </summary>
        internal ConnectionMode ConnectionMode { get; set; } = ConnectionMode.Duplex;
        /// <summary>
        /// Interfaces known for outgoing calls, keyed by the IDs both sides agree on.
        /// </summary>
        internal InterfaceCollection interfaces { get; private set; } = new InterfaceCollection();
        /// <summary>
        /// Local objects that answer incoming calls, keyed by the same interface IDs.
        /// </summary>
        private readonly CalleeCollection callees = new CalleeCollection();

        protected Peer(IArgumentSerializer argumentSerializer)
        {
            ArgumentSerializer = argumentSerializer;
        }

        private IArgumentSerializer ArgumentSerializer { get; }

        /// <summary>
        /// Returns default(T) when proxy generation fails, and null when the generated type or its
        /// constructor is not found.
        /// </summary>
        public T InstanciateProxy<T>()
        {
            if (ConnectionMode != ConnectionMode.Duplex)
            {
                throw new System.InvalidOperationException();
            }

            Type type = typeof(T);

            // A concrete class is treated as an existing proxy and built through any constructor,
            // public or not, that accepts this peer.
            if (!type.IsInterface)
            {
                this.ResolveInterface(type);
                return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new object[] { this }, null);
            }

            // A proxy assembly already loaded under the expected name is reused, so each interface
            // type is generated only once per app domain.
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == ProxyGenerator.GetAssemblyName(type));

            if (assembly == null)
            {
                ProxyGenerator proxyGenerator = new ProxyGenerator();
                assembly = proxyGenerator.GetProxyAssembly(type);

                if (assembly == null)
                {
                    System.Console.WriteLine(proxyGenerator.LastError);
                    return default(T);
                }
            }

            // The generated proxy class is expected under the interface's full name plus "Impl".
            Type instanceType = assembly.GetType(type.FullName + "Impl");
            this.ResolveInterface(instanceType);

            // The constructor must take exactly the runtime peer type, not Peer, so a proxy built
            // for one peer subclass cannot be created from another.
            ConstructorInfo constructor = instanceType?.GetConstructor(new[] { this.GetType() });
            return (T)constructor?.Invoke(new object[] { this });
        }

        /// <summary>
        /// Exposes the callee's interface under the ID it resolves to, replacing any callee already
        /// registered there.
        /// </summary>
        public void RegisterCallee(object callee)
        {
            var type = callee.GetType();
            Interface @interface = GetProxyInterface(type, true);
            callees.Set(@interface, callee);
        }

        /// <summary>
        /// Only the first open connection carries the call, so with several connected clients the
        /// others are never called.
        /// </summary>
        object IProxyCallbackHandler.HandleProxyCallback(string interfaceName, string procedureName, object[] parameters, MethodBase methodBase)
        {
            MethodInfo methodInfo = methodBase as MethodInfo;

            var connection = GetConnections().FirstOrDefault();

            if (connection == null)
            {
                this.HandleError($"Procedure {interfaceName}.{procedureName} could not be executed because the connection is either not opened yet or has been closed");
                return methodInfo?.ReturnType.GetDefault();
            }

            // An overload whose parameter types match no registered procedure ends at "could not
            // be found" below.
            if (interfaces.TryGetProcedureIDs(interfaceName, procedureName, methodInfo,
                out ushort interfaceID, out ushort procedureID))
            {
                var request = new CallMessage(interfaceID, procedureID, ArgumentSerializer.SerializeCallIn(methodInfo, parameters));
                // The interceptor is registered before Send so a fast reply carrying this CallID
                // cannot arrive unobserved.
                BaseConnection.MessageInterceptor<ResultMessage> interceptor = connection.InterceptResultMessage(request.CallID);
                connection.Send(request);

                // Only a non-null Result leads to waiting; otherwise the call is reported as
                // cancelled.
                if (interceptor?.Result != null)
                {
                    // The timeout argument is 1000 * 1000, that is 1,000,000.
                    if (!interceptor.Wait(1000 * 1000))
                    {
                        this.HandleError($"Procedure {interfaceName}.{procedureName} did not return properly");
                        return methodInfo?.ReturnType.GetDefault();
                    }

                    if (interceptor.Result.Flags.HasFlag(HeaderFlags.Failure))
                    {
                        // The error code is the low byte of the flags: flags 0x0103 give (0x0103 &
                        // 0xFF) = 0x03, cast to Error.
                        this.HandleError($"Procedure {interfaceName}.{procedureName} received an error \"{(Error)( ( (UInt16) interceptor.Result.Flags) & (UInt16) 0xFF)}\" from remote peer");
                        return methodInfo?.ReturnType.GetDefault();
                    }

                    // Out and ref values are written back into the caller's parameters array along
                    // with the return value.
                    return ArgumentSerializer.DeserializeCallOut(methodInfo, interceptor.Result.Output, parameters);
                }
                else
                {
                    this.HandleError($"Procedure {interfaceName}.{procedureName} was cancelled");
                    return methodInfo?.ReturnType.GetDefault();
                }
            }

            this.HandleError($"Procedure {interfaceName}.{procedureName} could not be found");
            return methodInfo?.ReturnType.GetDefault();
        }

        /// <summary>
        /// Being async void, it returns to the message loop at the first await while the callee
        /// runs, and its exceptions cannot reach the caller.
        /// </summary>
        internal async void HandleCallMessage(BaseConnection connection, CallMessage message)
        {
            ResultMessage resultMessage = null;

            // These checks only choose the error to send; TryGetProcedure below repeats the
            // lookup.
            if (!callees.HasInterface(message.InterfaceID))
            {
                resultMessage = new ResultMessage(message.CallID, message.InterfaceID, message.ProcedureID, Error.InterfaceNotFound);
            }
            else if (!callees.HasProcedure(message.InterfaceID, message.ProcedureID))
            {
                resultMessage = new ResultMessage(message.CallID, message.InterfaceID, message.ProcedureID, Error.ProcedureNotFound);
            }

            if (callees.TryGetProcedure(message.InterfaceID, message.ProcedureID, out TargetedInterface @interface, out Procedure procedure))
            {
                try
                {
                    // The array is sized from the method's own parameters, so out parameters get
                    // slots that SerializeCallOut can read back.
                    object[] parameters = new object[procedure.MethodInfo.GetParameters().Length];
                    ArgumentSerializer.DeserializeCallIn(procedure.MethodInfo, message.Input, parameters);
                    // The invocation runs on a worker task so a slow callee does not hold up the
                    // thread that delivered the message.
                    var result = await Task.Run(() => procedure.MethodInfo.Invoke(@interface.Target, parameters));
                    byte[] output = ArgumentSerializer.SerializeCallOut(procedure.MethodInfo, result, parameters);
                    resultMessage = new ResultMessage(message.CallID, message.InterfaceID, message.ProcedureID, output);
                }
                catch (Exception e)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine($"Message: {e.Message}\nStack: {e.StackTrace}");

                    // Each nested inner exception is appended, which keeps the real cause visible
                    // when Invoke wraps it.
                    for (Exception exception = e.InnerException; exception != null; exception = exception.InnerException)
                    {
                        sb.AppendLine("========== INNER EXCEPTION ==========");
                        sb.AppendLine($"Message: {exception.Message}\nStack: {exception.StackTrace}");
                    }

                    HandleError(sb.ToString());
                }
            }

            // A reply is always sent so the caller's interceptor is released; when nothing set a
            // result above, including after a caught exception, it carries Error.None.
            if (resultMessage == null)
            {
                resultMessage = new ResultMessage(message.CallID, message.InterfaceID, message.ProcedureID, Error.None);
            }

            connection.Send(resultMessage);
        }

        protected void HandleError(string message)
        {
            OnError?.Invoke(this, message);
        }

        /// <summary>
        /// An interface is resolved again when it is unknown, or known but has procedures without a
        /// MethodInfo and so cannot be invoked locally.
        /// </summary>
        private Interface GetProxyInterface(Type type, bool implemented)
        {
            if (!interfaces.TryGetInterface(Interface.GetInterfaceName(type), out Interface @interface) || @interface.Procedures.Any(p => p.MethodInfo == null))
            {
                // A stored entry serves as the response itself; only an unknown name asks the
                // subclass to resolve one.
                Interface response = @interface ?? ResolveProxyInterface(type, implemented);

                if (response == null)
                {
                    return null;
                }

                // A fresh definition built from the local type is loaded from the response and
                // stored at the slot of its ID, replacing the entry there.
                @interface = Interface.CreateDefinition(type);
                @interface.LoadFromResponse(response);
                interfaces.Set(@interface);
            }

            return @interface;
        }

        /// <summary>
        /// Called for its side effect of filling the interfaces collection; the result is
        /// discarded.
        /// </summary>
        private void ResolveInterface(Type type)
        {
            GetProxyInterface(type, false);
        }

        internal abstract BaseConnection[] GetConnections();
        public abstract void Close();

        public delegate void ConnectionEventHandler(Peer client);
        public delegate void ErrorEventHandler(Peer client, string message);

        internal abstract Interface ResolveProxyInterface(Type type, bool implemented);
    }
}
