using System;

namespace Infragistics.Portable.Runtime
{
    /// <summary>
    /// Marks a member that is not part of a widget's surface. It has no behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SuppressWidgetMemberAttribute : Attribute
    {
    }
}
