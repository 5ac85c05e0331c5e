using System;

namespace Infragistics.Portable.Runtime
{
    /// <summary>
    /// Marks a member whose name must be kept as written. It has no behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DontObfuscateAttribute : Attribute
    {
    }
}
