using System;

namespace Sytazo.Diagnostics.Annotations
{
    /// <summary>
    /// 标记值不会为 null
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// 标记值可能为 null
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
