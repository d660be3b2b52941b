/*
 * A key and its value, such as one choice of a Variable: its text and its value.
 */
namespace Core
{
    internal class Pair<TKey, TValue>
    {
        public Pair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; }

        public TValue Value { get; }
    }
}
