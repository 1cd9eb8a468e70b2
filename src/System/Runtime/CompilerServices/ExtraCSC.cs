/*
 * Declares, as internal types, the attributes that the C# compiler refers to for nullable
 * annotations, ref-safety rules and embedded attributes, so these language features build against
 * .NET Standard 2.1.
 */
#nullable enable

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Allowed once per module; Version stores the rule set number it is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version) => this.Version = version;
    }

    // Required for 'T?' types to work on .NET Standard 2.1
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct,
        AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute 
    {
        /// <summary>
        /// Holds a single byte that the nullable state of a whole type or method defaults to.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte flag) => Flag = flag;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter |
        AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue,
        AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute 
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// The single-byte form is wrapped in a one-element array, so both constructors fill
        /// NullableFlags the same way.
        /// </summary>
        public NullableAttribute(byte flag) => NullableFlags = new[] { flag };
        public NullableAttribute(byte[] flags) => NullableFlags = flags;
    }
}

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Marks the attribute types as embedded in this assembly only.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute() {}
    }
}
