/*
 * A text shown in a view, such as a radio button's content.
 */
namespace Core
{
    internal class LocalizedString
    {
        private readonly string text;

        public LocalizedString(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }
}
