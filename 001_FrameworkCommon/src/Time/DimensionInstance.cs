/*
 * One possible value of a dimension, with its definition text, its integer ID and, once compiled,
 * the condition expression that selects it.
 */
using System;
using System.Linq.Expressions;

namespace Framework.Common.Time
{
    public class DimensionInstance
    {
        private string _name;
        internal Expression Expression { get; set; }
        public string Name
        {
            get
            {
                // Computed once from Value and cached: an enum value gives its member name, and
                // anything else gives its ToString.
                if(_name == null)
                {
                    _name = Value.GetType().IsEnum ? Enum.GetName(Value.GetType(), Value) : Value.ToString();
                }
                return _name;
            }
        }
        public object Value { get; internal set; }
        public string Definition { get; private set; }
        public int InstanceId { get; private set; }

        internal DimensionInstance(object value, int dimensionId)
        {
            Value = value;
            // -1 means the ID is derived from the value's text, e.g. a value of 7 gets ID 7;
            // non-numeric text then makes Int32.Parse throw.
            InstanceId = dimensionId == -1 ? Int32.Parse(value.ToString()) : dimensionId;
        }

        public DimensionInstance(string name, string expressionDefinition, int dimensionId)
        {
            InstanceId = dimensionId;
            // Value holds the name string, so Name returns it unchanged.
            Value = name;
            Definition = expressionDefinition;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
