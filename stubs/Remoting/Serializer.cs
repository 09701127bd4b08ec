// Replaces Remoting (the product's remote-object library, not served by any registry): how
// values cross the wire. JSON (Newtonsoft.Json) with the value's type next to it; custom
// serializers registered by the program, surrogates for services, and BeforeSerialize /
// AfterDeserialize callbacks are honoured. Only types from the framework and from assemblies
// given to ContractHelper.Init are rebuilt from their names.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Remoting
{
    public static class ContractHelper
    {
        static readonly ConcurrentDictionary<Assembly, bool> _assemblies = new ConcurrentDictionary<Assembly, bool>();
        static readonly string _runtimeDirectory = Path.GetDirectoryName(typeof(object).Assembly.Location);

        /// <summary>The role this process was initialised for.</summary>
        public static ConstructType Role { get; private set; } = ConstructType.ServerAndClient;

        /// <summary>
        /// Records the process role and the assemblies whose types may cross the wire.
        /// </summary>
        public static void Init(ConstructType type, Assembly[] assemblies)
        {
            Role = type;
            if (assemblies == null)
                return;
            foreach (var a in assemblies)
            {
                if (a != null)
                    _assemblies[a] = true;
            }
        }

        internal static bool IsAllowed(Assembly assembly)
        {
            if (assembly == typeof(ContractHelper).Assembly || assembly == typeof(JToken).Assembly || _assemblies.ContainsKey(assembly))
                return true;
            var location = assembly.Location;
            return !string.IsNullOrEmpty(location) && string.Equals(Path.GetDirectoryName(location), _runtimeDirectory, StringComparison.Ordinal);
        }

        internal static string NameOf(Type type)
        {
            if (!IsAllowed(type.Assembly))
                throw new SerializationException("Type is not registered for remoting: " + type.FullName);
            return type.AssemblyQualifiedName;
        }

        internal static Type Resolve(string name)
        {
            var type = Type.GetType(name, ResolveAssembly, null, false);
            if (type == null)
                throw new SerializationException("Type cannot be used for remoting: " + name);
            return type;
        }

        static Assembly ResolveAssembly(AssemblyName name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (AssemblyName.ReferenceMatchesDefinition(name, a.GetName()) && IsAllowed(a))
                    return a;
            }
            Assembly loaded;
            try
            {
                loaded = Assembly.Load(name);
            }
            catch (Exception)
            {
                return null;
            }
            return IsAllowed(loaded) ? loaded : null;
        }
    }

    public static class Serializer
    {
        internal sealed class Custom
        {
            public Func<object, byte[]> Serialize;
            public Func<Type, byte[], object> Deserialize;
        }

        static readonly ConcurrentDictionary<Type, Custom> _custom = new ConcurrentDictionary<Type, Custom>();

        /// <summary>
        /// Values of T (and of types derived from it) are sent as the bytes <paramref name="serialize"/>
        /// makes and rebuilt with <paramref name="deserialize"/>.
        /// </summary>
        public static void RegisterCustomSerializer<T>(Func<object, byte[]> serialize, Func<Type, byte[], object> deserialize)
        {
            if (serialize == null)
                throw new ArgumentNullException(nameof(serialize));
            if (deserialize == null)
                throw new ArgumentNullException(nameof(deserialize));
            _custom[typeof(T)] = new Custom { Serialize = serialize, Deserialize = deserialize };
            Resolver = new RemotingContractResolver();
        }

        internal static Custom FindCustom(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (_custom.TryGetValue(t, out var c))
                    return c;
            }
            return null;
        }

        static RemotingContractResolver Resolver = new RemotingContractResolver();

        internal static JsonSerializer Create(object context)
        {
            return JsonSerializer.Create(new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new ContractBinder(),
                ContractResolver = Resolver,
#pragma warning disable SYSLIB0050 // Newtonsoft.Json takes its context as a StreamingContext
                Context = new StreamingContext(StreamingContextStates.Remoting, context),
#pragma warning restore SYSLIB0050
                Converters = { new IPAddressConverter() }
            });
        }

        /// <summary>
        /// A value and the name of its type, as it travels.
        /// </summary>
        internal static WireValue ToWire(object value, JsonSerializer serializer)
        {
            if (value == null)
                return null;
            var type = value.GetType();
            var custom = FindCustom(type);
            if (custom != null)
                return new WireValue { T = ContractHelper.NameOf(type), C = Convert.ToBase64String(custom.Serialize(value)) };
            var surrogateType = SurrogateConverter.SurrogateTypeOf(type);
            if (surrogateType != null)
            {
                var surrogate = SurrogateConverter.ToSurrogate(value, surrogateType);
                return new WireValue { T = ContractHelper.NameOf(surrogate.GetType()), V = JToken.FromObject(surrogate, serializer) };
            }
            return new WireValue { T = ContractHelper.NameOf(type), V = JToken.FromObject(value, serializer) };
        }

        internal static object FromWire(WireValue wire, JsonSerializer serializer)
        {
            if (wire == null || wire.T == null)
                return null;
            var type = ContractHelper.Resolve(wire.T);
            if (wire.C != null)
            {
                var custom = FindCustom(type) ?? throw new SerializationException("No custom serializer for " + type.FullName);
                return custom.Deserialize(type, Convert.FromBase64String(wire.C));
            }
            return wire.V == null ? null : wire.V.ToObject(type, serializer);
        }

        /// <summary>
        /// Fits a received value to the type a parameter or result wants: numbers and enums are
        /// converted, anything else must already be of that type.
        /// </summary>
        internal static bool TryFit(object value, Type target, out object result)
        {
            result = value;
            if (target == typeof(void))
                return true;
            if (value == null)
                return !target.IsValueType || Nullable.GetUnderlyingType(target) != null;
            if (target.IsInstanceOfType(value))
                return true;
            var t = Nullable.GetUnderlyingType(target) ?? target;
            try
            {
                if (t.IsEnum && (value is IConvertible))
                {
                    result = Enum.ToObject(t, Convert.ChangeType(value, Enum.GetUnderlyingType(t)));
                    return true;
                }
                if (value.GetType().IsEnum && t.IsPrimitive)
                {
                    result = Convert.ChangeType(value, t);
                    return true;
                }
                if (t.IsPrimitive && value is IConvertible && value.GetType().IsPrimitive)
                {
                    result = Convert.ChangeType(value, t);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            result = null;
            return false;
        }

        internal static object Fit(object value, Type target)
        {
            if (!TryFit(value, target, out var result))
                throw new InvalidCastException($"A remote value of type {value?.GetType().FullName} does not fit {target.FullName}");
            return result;
        }
    }

    internal sealed class WireValue
    {
        public string T;
        public JToken V;
        public string C;
    }

    internal sealed class ContractBinder : ISerializationBinder
    {
        public Type BindToType(string assemblyName, string typeName)
            => ContractHelper.Resolve(assemblyName == null ? typeName : typeName + ", " + assemblyName);

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            ContractHelper.NameOf(serializedType);
            assemblyName = serializedType.Assembly.FullName;
            typeName = serializedType.FullName;
        }
    }

    internal sealed class RemotingContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            var contract = base.CreateContract(objectType);
            if (Serializer.FindCustom(objectType) != null)
                contract.Converter = new CustomConverter();
            else if (SurrogateConverter.SurrogateTypeOf(objectType) != null)
                contract.Converter = new SurrogateConverter();
            foreach (var m in CallbackMethods(objectType, typeof(BeforeSerializeAttribute)))
                contract.OnSerializingCallbacks.Add((o, c) => m.Invoke(o, null));
            foreach (var m in CallbackMethods(objectType, typeof(AfterDeserializeAttribute)))
                contract.OnDeserializedCallbacks.Add((o, c) => m.Invoke(o, null));
            return contract;
        }

        /// <summary>
        /// Methods marked on the class itself or on an interface it implements (the class's
        /// implementation of that interface method is the one called).
        /// </summary>
        static IEnumerable<MethodInfo> CallbackMethods(Type type, Type attribute)
        {
            if (type.IsInterface || type.IsPrimitive || type.IsArray)
                return Enumerable.Empty<MethodInfo>();
            var found = new List<MethodInfo>();
            foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.GetParameters().Length == 0 && m.IsDefined(attribute, true))
                    found.Add(m);
            }
            foreach (var i in type.GetInterfaces())
            {
                var map = type.GetInterfaceMap(i);
                for (int k = 0; k < map.InterfaceMethods.Length; k++)
                {
                    if (map.InterfaceMethods[k].IsDefined(attribute, false) && !found.Contains(map.TargetMethods[k]))
                        found.Add(map.TargetMethods[k]);
                }
            }
            return found;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var props = base.CreateProperties(type, memberSerialization);
            if (typeof(Remotable).IsAssignableFrom(type))
            {
                // A proxy travels as its settable state only; its getters may call the remote side.
                props = props.Where(p => p.Writable).ToList();
            }
            return props;
        }
    }

    internal sealed class CustomConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => Serializer.FindCustom(objectType) != null;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => writer.WriteValue(Convert.ToBase64String(Serializer.FindCustom(value.GetType()).Serialize(value)));

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            return Serializer.FindCustom(objectType).Deserialize(objectType, Convert.FromBase64String((string)reader.Value));
        }
    }

    /// <summary>
    /// Writes a value that has a surrogate type as that surrogate (with its type name): a service
    /// travels as a proxy to it, a data object as its plain copy.
    /// </summary>
    internal sealed class SurrogateConverter : JsonConverter
    {
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType) => SurrogateTypeOf(objectType) != null;

        internal static Type SurrogateTypeOf(Type type)
        {
            return type.GetCustomAttribute<HasSurrogateTypeAttribute>(true)?.SurrogateType;
        }

        internal static object ToSurrogate(object service, Type surrogateType)
        {
            var serviceType = service.GetType();
            foreach (var t in new[] { surrogateType, serviceType })
            {
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name == "op_Implicit" && m.ReturnType == surrogateType && m.GetParameters().Length == 1
                        && m.GetParameters()[0].ParameterType.IsAssignableFrom(serviceType))
                        return m.Invoke(null, new[] { service });
                }
            }
            if (!(service is RemotableService))
            {
                // A data class without a conversion travels as its surrogate built from it, or
                // with the properties both types share copied over.
                var ctor = surrogateType.GetConstructor(new[] { serviceType });
                if (ctor != null)
                    return ctor.Invoke(new[] { service });
                var copy = Activator.CreateInstance(surrogateType);
                foreach (var p in surrogateType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var from = serviceType.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance);
                    if (p.CanWrite && p.GetIndexParameters().Length == 0 && from != null && from.CanRead
                        && from.GetIndexParameters().Length == 0 && p.PropertyType.IsAssignableFrom(from.PropertyType))
                        p.SetValue(copy, from.GetValue(service));
                }
                return copy;
            }
            var proxy = Activator.CreateInstance(surrogateType);
            if (proxy is Remotable r)
                r.ContractID = ((RemotableService)service).ContractID;
            return proxy;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var surrogate = ToSurrogate(value, SurrogateTypeOf(value.GetType()));
            var body = JObject.FromObject(surrogate, serializer);
            serializer.SerializationBinder.BindToName(surrogate.GetType(), out var asm, out var name);
            var o = new JObject { ["$type"] = name + ", " + asm };
            foreach (var p in body.Properties())
            {
                if (p.Name != "$type")
                    o.Add(p.Name, p.Value);
            }
            o.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            => throw new NotSupportedException();
    }

    internal sealed class IPAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IPAddress).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(value.ToString());

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            => reader.TokenType == JsonToken.Null ? null : IPAddress.Parse((string)reader.Value);
    }
}
