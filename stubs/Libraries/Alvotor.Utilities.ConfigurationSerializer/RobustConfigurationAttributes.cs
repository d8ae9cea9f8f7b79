// Stand-in for the Alvotor.Utilities.ConfigurationSerializer library: marks a settings class and the properties it saves.
using System;

namespace Alvotor.Utilities.ConfigurationSerializer
{
    /// <summary>
    /// Name and XML namespace of the root element; Name defaults to the class name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RobustConfigurationContractAttribute : Attribute
    {
        public string Name { get; set; }
        public string Namespace { get; set; }
    }

    /// <summary>
    /// A property saved as an element of its own name (its setter may be private).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RobustConfigurationMemberAttribute : Attribute
    {
    }
}
