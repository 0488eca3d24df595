using System;

namespace Framework.Common.Factory
{
    /// <summary>
    /// Marks a class of the object factory itself, so that it is never taken for the caller of a resolution.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ObjectFactoryClassAttribute : Attribute
    {
    }
}
