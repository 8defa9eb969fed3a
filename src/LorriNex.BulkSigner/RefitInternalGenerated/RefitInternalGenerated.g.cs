using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace LorriNex.BulkSigner.RefitInternalGenerated
{
    /// <summary>
    /// Type Preserving Attribute
    /// <remarks>
    /// This attribute is used to preserve the source code with the original compiler / linker directive
    /// </remarks>
    /// </summary>
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    sealed class PreserveAttribute : System.Attribute
    {
        // ReSharper disable UnusedMember.Local
        // ReSharper disable RedundantDefaultMemberInitializer
        public bool AllMembers;
        public bool Conditional = false;
        // ReSharper enable UnusedMember.Local
    }
}
