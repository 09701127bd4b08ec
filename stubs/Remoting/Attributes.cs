// Replaces Remoting (the product's remote-object library, not served by any registry): the
// contract attributes. They mark how a type takes part in remoting; the JSON wire format in
// Serializer.cs honours BeforeSerialize/AfterDeserialize and HasSurrogateType.
using System;

namespace Remoting
{
    /// <summary>
    /// How a class takes part in remoting, and the role a process plays (ContractHelper.Init).
    /// </summary>
    public enum ConstructType
    {
        All,
        ServerAndClient,
        ServerOnly,
        LocalOnly,
        Root,
        Cascade,
        Primitive,
        Session,
        DataTransferObject,
        Proxy,
        Binary,
        MachineIdentifier,
        Seldevel,
        Singleton,
        Surrogate,
        SyncMethod,
        DelegateConstructed,
        ORMObject,
        PROGRAM_TREE
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
    public sealed class ConstructClassAttribute : Attribute
    {
        public ConstructClassAttribute()
            : this(ConstructType.All)
        {
        }

        public ConstructClassAttribute(ConstructType type)
        {
            Type = type;
        }

        public ConstructType Type { get; }
    }

    /// <summary>
    /// On a RemotableService: when the service is sent to a client, the client gets an instance
    /// of the surrogate (a Remotable proxy) that reaches the service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class HasSurrogateTypeAttribute : Attribute
    {
        public HasSurrogateTypeAttribute(Type surrogateType)
        {
            SurrogateType = surrogateType;
        }

        public Type SurrogateType { get; }
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false)]
    public sealed class ContractAttribute : Attribute
    {
        public ContractAttribute(int version)
        {
            Version = version;
        }

        public int Version { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, Inherited = false)]
    public sealed class MemberAttribute : Attribute
    {
        public MemberAttribute(int id)
        {
            ID = id;
        }

        public int ID { get; }
    }

    /// <summary>The marked method runs before an object is serialized.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class BeforeSerializeAttribute : Attribute
    {
    }

    /// <summary>The marked method runs after an object is deserialized.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class AfterDeserializeAttribute : Attribute
    {
    }
}
