/*
 * Lets an enum field carry a text label through an attribute and reads that label back by
 * reflection, giving null when the field has none.
 */
using System;
using System.Reflection;

namespace AgentWrapper.Utilities
{
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public string StringValue { get; protected set; }

        public StringValueAttribute(string value) 
        {
            this.StringValue = value;
        }
    }

    public static class StringValueExtensions
    {
        public static string GetStringValue(this Enum value) 
        {
            // Finds the enum field named by the value's ToString and reads only attributes
            // declared directly on it, not inherited ones.
            StringValueAttribute[] attribs = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(StringValueAttribute), 
                                                                     false) as StringValueAttribute[];
            if(attribs.Length == 0)
                return null;
            // When several labels are present, only the first is returned.
            return attribs[0].StringValue; 
        }
    }
}
