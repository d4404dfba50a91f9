using System;
using System.Diagnostics.CodeAnalysis;

namespace TelraNia.Droid.RefitInternalGenerated
{
    /// <summary>
    /// Local copy of the linker Preserve attribute; the linker matches it by name, so generated
    /// code can keep members without referencing Xamarin assemblies.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        //
        // Summary:
        //     Use this parameter to specify that all members of the current type must be preserved
        //     by the IL Linker.
        public bool AllMembers;
        //
        // Summary:
        //     Use this parameter to specify that the method must be preserved only if its containing
        //     type is preserved. The IL Linker will still remove the method if the type is never
        //     used. This is useful for preserving virtual method overrides.
        public bool Conditional;
    }
}
