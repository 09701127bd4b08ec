// Replaces Remoting (the product's remote-object library, not served by any registry): the
// client side. A Remotable proxy sends member calls and event subscriptions for its ContractID
// through an IClientTransport; TcpClientTransport connects to a TcpServerTransport.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Newtonsoft.Json;

namespace Remoting
{
    public interface IClientTransport : IDisposable
    {
        /// <summary>Calls a member of the service; the result is the remote value or the remote exception.</summary>
        Task<object> InvokeAsync(string contractID, string member, object[] args);

        Task<object> GetFieldAsync(string contractID, string name);

        /// <summary>Forwards the service's event to <paramref name="handler"/> until unsubscribed.</summary>
        void Subscribe(string contractID, string eventName, Action<object[]> handler);

        void Unsubscribe(string contractID, string eventName, Action<object[]> handler);
    }

    /// <summary>
    /// Connects to a TcpServerTransport on this machine (or the host given) on first use.
    /// </summary>
    public class TcpClientTransport : IClientTransport
    {
        readonly string _host;
        readonly int _port;
        readonly object _gate = new object();
        readonly ConcurrentDictionary<long, TaskCompletionSource<Frame>> _pending = new ConcurrentDictionary<long, TaskCompletionSource<Frame>>();
        readonly Dictionary<string, List<Action<object[]>>> _subscriptions = new Dictionary<string, List<Action<object[]>>>();
        readonly ActionBlock<Frame> _events;
        readonly JsonSerializer _serializer;
        TcpClient _client;
        FrameStream _frames;
        long _nextId;
        bool _disposed;

        public TcpClientTransport(int port)
            : this(IPAddress.Loopback.ToString(), port)
        {
        }

        public TcpClientTransport(string host, int port)
        {
            _host = host;
            _port = port;
            _serializer = Serializer.Create(this);
            // Events are handed to subscribers one at a time, in order, off the reading thread,
            // so a handler may itself call the server.
            _events = new ActionBlock<Frame>(f => DeliverEvent(f));
        }

        FrameStream Connection()
        {
            lock (_gate)
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(TcpClientTransport));
                if (_frames != null)
                    return _frames;
                var client = new TcpClient { NoDelay = true };
                try
                {
                    client.Connect(_host, _port);
                }
                catch (SocketException e)
                {
                    client.Dispose();
                    throw new DeviceException($"Cannot connect to the server at {_host}:{_port}", e);
                }
                _client = client;
                _frames = new FrameStream(client.GetStream());
                var frames = _frames;
                _ = ReadLoop(client, frames);
                // After a reconnect the server knows none of our subscriptions: send them again.
                foreach (var key in _subscriptions.Keys)
                {
                    var parts = key.Split('\n');
                    _ = Send(frames, FrameKind.Subscribe, parts[0], parts[1], null);
                }
                return frames;
            }
        }

        async Task ReadLoop(TcpClient client, FrameStream frames)
        {
            Exception failure = null;
            try
            {
                Frame frame;
                while ((frame = await frames.ReadAsync().ConfigureAwait(false)) != null)
                {
                    if (frame.Kind == FrameKind.Event)
                        _events.Post(frame);
                    else if (_pending.TryRemove(frame.Id, out var tcs))
                        tcs.TrySetResult(frame);
                }
            }
            catch (Exception e)
            {
                failure = e;
            }
            lock (_gate)
            {
                if (_frames == frames)
                {
                    _frames = null;
                    _client = null;
                }
            }
            client.Dispose();
            foreach (var id in _pending.Keys.ToArray())
            {
                if (_pending.TryRemove(id, out var tcs))
                    tcs.TrySetException(new DeviceException("The connection to the server was lost", failure));
            }
        }

        async Task<object> Send(FrameStream frames, FrameKind kind, string contract, string member, object[] args)
        {
            var id = Interlocked.Increment(ref _nextId);
            var tcs = new TaskCompletionSource<Frame>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = tcs;
            var request = new Frame
            {
                Kind = kind,
                Id = id,
                Contract = contract,
                Member = member,
                Args = args?.Select(a => Serializer.ToWire(a, _serializer)).ToArray()
            };
            try
            {
                await frames.WriteAsync(request).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _pending.TryRemove(id, out _);
                throw new DeviceException("The connection to the server was lost", e);
            }
            var response = await tcs.Task.ConfigureAwait(false);
            if (response.Error != null)
                throw FrameStream.FromError(response.Error);
            return Serializer.FromWire(response.Result, _serializer);
        }

        public Task<object> InvokeAsync(string contractID, string member, object[] args)
            => Send(Connection(), FrameKind.Call, contractID, member, args ?? new object[0]);

        public Task<object> GetFieldAsync(string contractID, string name)
            => Send(Connection(), FrameKind.GetField, contractID, name, null);

        public void Subscribe(string contractID, string eventName, Action<object[]> handler)
        {
            var key = contractID + "\n" + eventName;
            bool first;
            lock (_gate)
            {
                if (!_subscriptions.TryGetValue(key, out var list))
                    _subscriptions[key] = list = new List<Action<object[]>>();
                first = list.Count == 0;
                list.Add(handler);
            }
            if (!first)
                return;
            try
            {
                Send(Connection(), FrameKind.Subscribe, contractID, eventName, null).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                lock (_gate)
                {
                    _subscriptions[key].Remove(handler);
                    if (_subscriptions[key].Count == 0)
                        _subscriptions.Remove(key);
                }
                throw;
            }
        }

        public void Unsubscribe(string contractID, string eventName, Action<object[]> handler)
        {
            var key = contractID + "\n" + eventName;
            FrameStream frames;
            lock (_gate)
            {
                if (!_subscriptions.TryGetValue(key, out var list) || !list.Remove(handler) || list.Count > 0)
                    return;
                _subscriptions.Remove(key);
                frames = _frames;
            }
            if (frames != null)
                Send(frames, FrameKind.Unsubscribe, contractID, eventName, null).GetAwaiter().GetResult();
        }

        void DeliverEvent(Frame frame)
        {
            Action<object[]>[] handlers;
            lock (_gate)
            {
                if (!_subscriptions.TryGetValue(frame.Contract + "\n" + frame.Member, out var list))
                    return;
                handlers = list.ToArray();
            }
            object[] args;
            try
            {
                args = (frame.Args ?? new WireValue[0]).Select(a => Serializer.FromWire(a, _serializer)).ToArray();
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Remoting: event {frame.Member} could not be read: {e}");
                return;
            }
            foreach (var h in handlers)
                h(args);
        }

        public void Dispose()
        {
            lock (_gate)
            {
                _disposed = true;
                _client?.Dispose();
                _client = null;
                _frames = null;
            }
            _events.Complete();
        }
    }

    /// <summary>
    /// Client proxy for the service registered under ContractID.
    /// </summary>
    public class Remotable : IDisposable
    {
        readonly object _gate = new object();
        readonly Dictionary<string, List<Delegate>> _handlers = new Dictionary<string, List<Delegate>>();
        readonly Dictionary<string, Action<object[]>> _forwarders = new Dictionary<string, Action<object[]>>();

        public Remotable()
        {
        }

        public Remotable(string id, IClientTransport transport)
        {
            ContractID = id;
            SetTransport(transport);
        }

        public string ContractID { get; set; }

        [JsonIgnore]
        public IClientTransport Transport { get; private set; }

        /// <summary>
        /// Points the proxy at a transport; events subscribed before are subscribed there.
        /// </summary>
        public virtual void SetTransport(IClientTransport transport)
        {
            string[] names;
            lock (_gate)
            {
                if (Transport == transport)
                    return;
                if (Transport != null)
                {
                    foreach (var kv in _forwarders)
                        TryUnsubscribe(Transport, kv.Key, kv.Value);
                }
                Transport = transport;
                names = _forwarders.Keys.ToArray();
            }
            if (transport != null)
            {
                foreach (var name in names)
                    transport.Subscribe(ContractID, name, _forwarders[name]);
            }
        }

        [OnDeserialized]
        void OnDeserializedRemotable(StreamingContext context)
        {
            // A proxy received from the server works through the transport it came on.
            if (Transport == null && context.Context is IClientTransport transport)
                SetTransport(transport);
        }

        public string GetMemberName(string memberName)
        {
            if (string.IsNullOrEmpty(memberName))
                throw new ArgumentException("A member name is required", nameof(memberName));
            return memberName;
        }

        public string GetMemberName<T>(Expression<Func<T>> member) => GetMemberName((LambdaExpression)member);

        public string GetMemberName(Expression<Action> member) => GetMemberName((LambdaExpression)member);

        static string GetMemberName(LambdaExpression member)
        {
            var body = member.Body;
            while (body is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked))
                body = u.Operand;
            switch (body)
            {
                case MethodCallExpression call:
                    return call.Method.Name;
                case MemberExpression m:
                    return m.Member.Name;
                default:
                    throw new ArgumentException("The expression names no member: " + member);
            }
        }

        IClientTransport RequireTransport()
            => Transport ?? throw new InvalidOperationException($"Remotable '{ContractID}' has no transport");

        public void DoRemoteFunction(string memberName, params object[] args)
            => RequireTransport().InvokeAsync(ContractID, memberName, args).GetAwaiter().GetResult();

        public T DoRemoteFunction<T>(string memberName, params object[] args)
            => (T)Serializer.Fit(RequireTransport().InvokeAsync(ContractID, memberName, args).GetAwaiter().GetResult(), typeof(T));

        public Task DoRemoteFunctionAsync(string memberName, params object[] args)
            => RequireTransport().InvokeAsync(ContractID, memberName, args);

        public async Task<T> DoRemoteFunctionAsync<T>(string memberName, params object[] args)
            => (T)Serializer.Fit(await RequireTransport().InvokeAsync(ContractID, memberName, args).ConfigureAwait(false), typeof(T));

        public Task<object> GetFieldAsync(string name) => RequireTransport().GetFieldAsync(ContractID, name);

        public void SubscribeEvent(Delegate handler, string eventName) => Add(eventName, handler, false);

        /// <summary>Like SubscribeEvent, but this handler runs before the others of that event.</summary>
        public void SubscribeEventFirstCalled(string eventName, Delegate handler) => Add(eventName, handler, true);

        public void UnsubscribeEvent(Delegate handler, string eventName)
        {
            if (handler == null)
                return;
            Action<object[]> forwarder = null;
            IClientTransport transport;
            lock (_gate)
            {
                if (!_handlers.TryGetValue(eventName, out var list) || !list.Remove(handler) || list.Count > 0)
                    return;
                _handlers.Remove(eventName);
                forwarder = _forwarders[eventName];
                _forwarders.Remove(eventName);
                transport = Transport;
            }
            if (transport != null)
                TryUnsubscribe(transport, eventName, forwarder);
        }

        void Add(string eventName, Delegate handler, bool first)
        {
            if (handler == null)
                return;
            Action<object[]> forwarder = null;
            IClientTransport transport;
            lock (_gate)
            {
                if (!_handlers.TryGetValue(eventName, out var list))
                {
                    _handlers[eventName] = list = new List<Delegate>();
                    var name = eventName;
                    forwarder = args => Raise(name, args);
                    _forwarders[eventName] = forwarder;
                }
                if (first)
                    list.Insert(0, handler);
                else
                    list.Add(handler);
                transport = Transport;
            }
            if (forwarder != null && transport != null)
                transport.Subscribe(ContractID, eventName, forwarder);
        }

        void TryUnsubscribe(IClientTransport transport, string eventName, Action<object[]> forwarder)
        {
            try
            {
                transport.Unsubscribe(ContractID, eventName, forwarder);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Remoting: unsubscribing {eventName} failed: {e.Message}");
            }
        }

        void Raise(string eventName, object[] args)
        {
            Delegate[] handlers;
            lock (_gate)
            {
                if (!_handlers.TryGetValue(eventName, out var list))
                    return;
                handlers = list.ToArray();
            }
            foreach (var h in handlers)
            {
                try
                {
                    var ps = h.GetType().GetMethod("Invoke").GetParameters();
                    var fitted = new object[ps.Length];
                    for (int i = 0; i < ps.Length; i++)
                        fitted[i] = Serializer.Fit(i < args.Length ? args[i] : null, ps[i].ParameterType);
                    h.DynamicInvoke(fitted);
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"Remoting: handler of {eventName} failed: {e}");
                }
            }
        }

        /// <summary>Drops this proxy's event subscriptions on the server.</summary>
        public virtual void Dispose()
        {
            KeyValuePair<string, Action<object[]>>[] forwarders;
            IClientTransport transport;
            lock (_gate)
            {
                forwarders = _forwarders.ToArray();
                _forwarders.Clear();
                _handlers.Clear();
                transport = Transport;
            }
            if (transport == null)
                return;
            foreach (var kv in forwarders)
                TryUnsubscribe(transport, kv.Key, kv.Value);
        }
    }
}
