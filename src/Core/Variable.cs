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
        private readonly bool hidden;
        private readonly bool derived;
        private readonly IEnumerable<Pair<string, object>> children;

        public Variable(string name, string title, DataType dataType, object value, bool hidden = false,
            bool derived = false, IEnumerable<Pair<string, object>> children = null)
        {
            Name = name;
            Title = title;
            Value = value;
            this.dataType = dataType;
            this.hidden = hidden;
            this.derived = derived;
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
        public bool IsHidden()
        {
            return hidden;
        }

        /// <summary>
        /// Whether the value is shown negated.
        /// </summary>
        public bool IsDerived()
        {
            return derived;
        }

        public IEnumerable<Pair<string, object>> GetChildren()
        {
            return children;
        }
    }
}
