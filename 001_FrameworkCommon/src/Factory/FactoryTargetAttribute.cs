using System;

namespace Framework.Common.Factory
{
    /// <summary>
    /// Marks a class as the implementation that the <see cref="ObjectFactory"/> resolves for a type, in one category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class FactoryTargetAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryTargetAttribute"/> class.
        /// </summary>
        /// <param name="targetType">The type the marked class is resolved for.</param>
        /// <param name="category">The category, one of the <see cref="FactoryTargetCategory"/> names.</param>
        public FactoryTargetAttribute(Type targetType, string category)
        {
            // AllowMultiple lets one class be registered for several types, or in both categories.
            // Inherited is false, so a subclass is not registered through its base's attribute.
            TargetType = targetType;
            // ObjectFactory compares this with the FactoryTargetCategory setting, ignoring case; a
            // target of another category is never registered.
            Category = category;
        }

        /// <summary>
        /// Gets the type the marked class is resolved for.
        /// </summary>
        public Type TargetType { get; private set; }

        /// <summary>
        /// Gets the category of the target.
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// Gets or sets the lifetime of the resolved instances.
        /// </summary>
        public FactoryTargetLifetime Lifetime { get; set; }

        /// <summary>
        /// Gets or sets whether instances are built with the parameterless constructor.
        /// </summary>
        public bool UseDefaultConstructor { get; set; }
    }

    /// <summary>
    /// Marks a class as the production implementation of a type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class FactoryProductionTargetAttribute : FactoryTargetAttribute
    {
        /// <summary>
        /// Production is also the category used when the FactoryTargetCategory setting is absent.
        /// </summary>
        public FactoryProductionTargetAttribute(Type targetType)
            : base(targetType, FactoryTargetCategory.Production)
        {
        }
    }

    /// <summary>
    /// Marks a class as the development implementation of a type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class FactoryDevelopmentTargetAttribute : FactoryTargetAttribute
    {
        /// <summary>
        /// Registered only when the FactoryTargetCategory setting names Development, in any case.
        /// </summary>
        public FactoryDevelopmentTargetAttribute(Type targetType)
            : base(targetType, FactoryTargetCategory.Development)
        {
        }
    }
}
