/*
 * One value of the trainer that an input view edits: its name, title, numeric kind, display
 * flags, current value and, for a choice, the choices as text and value.
 */
using System.Collections.Generic;

namespace Core
{
    internal class Variable
    {
        private readonly DataType dataType;
        private readonly bool hexadecimal;
        private readonly bool negative;
        private readonly IEnumerable<Pair<string, object>> children;

        public Variable(string name, string title, DataType dataType, object value,
            bool hexadecimal = false, bool negative = false,
            IEnumerable<Pair<string, object>> children = null)
        {
            Name = name;
            Title = title;
            Value = value;
            this.dataType = dataType;
            this.hexadecimal = hexadecimal;
            this.negative = negative;
            this.children = children ?? new Pair<string, object>[0];
        }

        public string Name { get; }

        public string Title { get; }

        public object Value { get; set; }

        public DataType GetDataType()
        {
            return dataType;
        }

        /// <summary>
        /// Whether the value is shown in hexadecimal.
        /// </summary>
        public bool IsHexadecimal()
        {
            return hexadecimal;
        }

        /// <summary>
        /// Whether the value is shown negated.
        /// </summary>
        public bool IsNegative()
        {
            return negative;
        }

        public IEnumerable<Pair<string, object>> GetChildren()
        {
            return children;
        }
    }
}
