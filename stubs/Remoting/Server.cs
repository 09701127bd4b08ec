// Replaces Remoting (the product's remote-object library, not served by any registry): the
// server side. RemotableServices register on an IServerTransport under their contract ID;
// TcpServerTransport serves them to clients over a loopback TCP port.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Remoting
{
    public interface IServerTransport : IDisposable
    {
        void Register(RemotableService service);
        void Unregister(RemotableService service);
        RemotableService Find(string contractID);
    }

    /// <summary>
    /// A service reachable by clients under its ContractID.
    /// </summary>
    public class RemotableService : IDisposable
    {
        string _contractID;

        /// <param name="name">The contract ID clients name.</param>
        /// <param name="isNamed">True: the service is registered under <paramref name="name"/>
        /// itself. False: many services share the name, so a unique suffix is added; clients reach
        /// such a service through a surrogate they are handed.</param>
        public RemotableService(IServerTransport transport, string name, bool isNamed)
        {
            Transport = transport;
            _contractID = isNamed ? (name ?? string.Empty) : (name ?? string.Empty) + "#" + Guid.NewGuid().ToString("N");
            transport?.Register(this);
        }

        [JsonIgnore]
        public IServerTransport Transport { get; }

        public string ContractID
        {
            get => _contractID;
            set
            {
                if (value == _contractID)
                    return;
                Transport?.Unregister(this);
                _contractID = value;
                Transport?.Register(this);
            }
        }

        public virtual void Dispose()
        {
            Transport?.Unregister(this);
        }
    }

    /// <summary>
    /// Serves the registered services on 127.0.0.1. Port 0 takes a free port; Port tells which.
    /// </summary>
    public class TcpServerTransport : IServerTransport
    {
        readonly ConcurrentDictionary<string, RemotableService> _services = new ConcurrentDictionary<string, RemotableService>();
        readonly ConcurrentDictionary<ServerConnection, bool> _connections = new ConcurrentDictionary<ServerConnection, bool>();
        readonly TcpListener _listener;
        volatile bool _disposed;

        public TcpServerTransport(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get; private set; }

        public void Start()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptLoop();
        }

        async Task AcceptLoop()
        {
            while (!_disposed)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    if (_disposed)
                        return;
                    continue;
                }
                client.NoDelay = true;
                var connection = new ServerConnection(this, client);
                _connections[connection] = true;
                _ = connection.Run().ContinueWith(t => _connections.TryRemove(connection, out _));
            }
        }

        public void Register(RemotableService service) => _services[service.ContractID] = service;

        public void Unregister(RemotableService service)
            => ((ICollection<KeyValuePair<string, RemotableService>>)_services).Remove(new KeyValuePair<string, RemotableService>(service.ContractID, service));

        public RemotableService Find(string contractID)
            => contractID != null && _services.TryGetValue(contractID, out var s) ? s : null;

        public void Dispose()
        {
            _disposed = true;
            _listener.Stop();
            foreach (var c in _connections.Keys)
                c.Close();
        }
    }

    internal sealed class ServerConnection
    {
        readonly IServerTransport _owner;
        readonly TcpClient _client;
        readonly FrameStream _frames;
        readonly JsonSerializer _serializer;
        readonly ConcurrentDictionary<string, EventForwarder> _subscriptions = new ConcurrentDictionary<string, EventForwarder>();

        public ServerConnection(IServerTransport owner, TcpClient client)
        {
            _owner = owner;
            _client = client;
            _frames = new FrameStream(client.GetStream());
            _serializer = Serializer.Create(owner);
        }

        public async Task Run()
        {
            try
            {
                Frame frame;
                while ((frame = await _frames.ReadAsync().ConfigureAwait(false)) != null)
                {
                    var f = frame;
                    _ = Task.Run(() => Handle(f));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                foreach (var s in _subscriptions.Values)
                    s.Detach();
                _subscriptions.Clear();
                Close();
            }
        }

        public void Close() => _client.Dispose();

        async Task Handle(Frame request)
        {
            var response = new Frame { Kind = FrameKind.Response, Id = request.Id };
            try
            {
                var service = _owner.Find(request.Contract)
                    ?? throw new ServiceNotFoundException($"No remotable service is registered as '{request.Contract}'");
                object result = null;
                switch (request.Kind)
                {
                    case FrameKind.Call:
                        var args = (request.Args ?? new WireValue[0]).Select(a => Serializer.FromWire(a, _serializer)).ToArray();
                        result = await Dispatcher.Invoke(_owner, service, request.Member, args).ConfigureAwait(false);
                        break;
                    case FrameKind.GetField:
                        result = Dispatcher.GetField(service, request.Member);
                        break;
                    case FrameKind.Subscribe:
                        var key = request.Contract + "\n" + request.Member;
                        if (!_subscriptions.ContainsKey(key))
                        {
                            var forwarder = new EventForwarder(this, service, request.Member);
                            if (_subscriptions.TryAdd(key, forwarder))
                                forwarder.Attach();
                        }
                        break;
                    case FrameKind.Unsubscribe:
                        if (_subscriptions.TryRemove(request.Contract + "\n" + request.Member, out var removed))
                            removed.Detach();
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected frame " + request.Kind);
                }
                response.Result = Serializer.ToWire(result, _serializer);
            }
            catch (Exception e)
            {
                response.Result = null;
                response.Error = FrameStream.ToError(e);
            }
            try
            {
                await _frames.WriteAsync(response).ConfigureAwait(false);
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Sends one raised event to the client; runs on the raising thread so events keep their order.
        /// </summary>
        internal void SendEvent(string contract, string eventName, object[] args)
        {
            try
            {
                var frame = new Frame
                {
                    Kind = FrameKind.Event,
                    Contract = contract,
                    Member = eventName,
                    Args = args.Select(a => Serializer.ToWire(a, _serializer)).ToArray()
                };
                _frames.WriteAsync(frame).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                if (_subscriptions.TryRemove(contract + "\n" + eventName, out var s))
                    s.Detach();
            }
        }
    }

    /// <summary>
    /// A handler attached to one event of a service that forwards each raise to one client.
    /// </summary>
    internal sealed class EventForwarder
    {
        static readonly MethodInfo _raise = typeof(EventForwarder).GetMethod(nameof(Raise), BindingFlags.Instance | BindingFlags.NonPublic);

        readonly ServerConnection _connection;
        readonly RemotableService _service;
        readonly string _contract;
        readonly string _eventName;
        readonly EventInfo _event;
        readonly Delegate _handler;

        public EventForwarder(ServerConnection connection, RemotableService service, string eventName)
        {
            _connection = connection;
            _service = service;
            _contract = service.ContractID;
            _eventName = eventName;
            _event = Dispatcher.FindEvent(service.GetType(), eventName)
                ?? throw new MissingMemberException(service.GetType().FullName, eventName);
            var invoke = _event.EventHandlerType.GetMethod("Invoke");
            if (invoke.ReturnType != typeof(void))
                throw new NotSupportedException("Only events without a return value can be forwarded: " + eventName);
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var body = Expression.Call(Expression.Constant(this), _raise,
                Expression.NewArrayInit(typeof(object), ps.Select(p => (Expression)Expression.Convert(p, typeof(object)))));
            _handler = Expression.Lambda(_event.EventHandlerType, body, ps).Compile();
        }

        void Raise(object[] args) => _connection.SendEvent(_contract, _eventName, args);

        public void Attach() => _event.GetAddMethod(true).Invoke(_service, new object[] { _handler });

        public void Detach()
        {
            try
            {
                _event.GetRemoveMethod(true).Invoke(_service, new object[] { _handler });
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Finds and calls the member a client named on a service.
    /// </summary>
    internal static class Dispatcher
    {
        const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static bool NameMatches(string declared, string wanted, bool isPublic)
            => declared == wanted ? isPublic : declared.EndsWith("." + wanted, StringComparison.Ordinal);

        internal static EventInfo FindEvent(Type type, string name)
            => type.GetEvents(Instance).FirstOrDefault(e => NameMatches(e.Name, name, e.GetAddMethod(false) != null));

        public static async Task<object> Invoke(IServerTransport transport, object service, string member, object[] args)
        {
            var type = service.GetType();
            // What object and RemotableService itself declare (GetType, Dispose, ...) is not for clients.
            foreach (var m in type.GetMethods(Instance).Where(m => NameMatches(m.Name, member, m.IsPublic)
                && m.GetBaseDefinition().DeclaringType != typeof(object) && m.GetBaseDefinition().DeclaringType != typeof(RemotableService)))
            {
                if (!TryBind(transport, m.GetParameters(), args, out var bound))
                    continue;
                object result;
                try
                {
                    result = m.Invoke(service, bound);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                if (result is Task task)
                {
                    await task.ConfigureAwait(false);
                    var rt = m.ReturnType;
                    return rt.IsGenericType && rt.GetGenericTypeDefinition() == typeof(Task<>) ? rt.GetProperty("Result").GetValue(task) : null;
                }
                return result;
            }
            var property = type.GetProperties(Instance).FirstOrDefault(p => p.DeclaringType != typeof(RemotableService)
                && NameMatches(p.Name, member, (p.GetGetMethod(false) ?? p.GetSetMethod(false)) != null));
            if (property != null && args.Length == 0 && property.CanRead)
                return property.GetValue(service);
            if (property != null && args.Length == 1 && property.CanWrite)
            {
                property.SetValue(service, Serializer.Fit(args[0], property.PropertyType));
                return null;
            }
            throw new MissingMethodException(type.FullName, member);
        }

        public static object GetField(object service, string name)
        {
            var type = service.GetType();
            var property = type.GetProperties(Instance).FirstOrDefault(p => p.CanRead && p.GetIndexParameters().Length == 0
                && NameMatches(p.Name, name, p.GetGetMethod(false) != null));
            if (property != null)
                return property.GetValue(service);
            var field = type.GetField(name, Instance);
            if (field != null)
                return field.GetValue(service);
            throw new MissingFieldException(type.FullName, name);
        }

        static bool TryBind(IServerTransport transport, ParameterInfo[] ps, object[] args, out object[] bound)
        {
            bound = null;
            if (args.Length > ps.Length)
                return false;
            var result = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                if (i >= args.Length)
                {
                    if (!ps[i].HasDefaultValue)
                        return false;
                    result[i] = ps[i].DefaultValue;
                    continue;
                }
                var arg = args[i];
                // A proxy handed back to the server stands for the service it reaches.
                if (arg is Remotable proxy && !ps[i].ParameterType.IsInstanceOfType(arg))
                    arg = transport.Find(proxy.ContractID) ?? arg;
                if (!Serializer.TryFit(arg, ps[i].ParameterType, out result[i]))
                    return false;
            }
            bound = result;
            return true;
        }
    }
}
