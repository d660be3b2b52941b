/*
 * Helpers for the input views.
 */
namespace Core
{
    internal static class Extensions
    {
        /// <summary>
        /// Makes the displayed text of a choice from the text of its pair.
        /// </summary>
        public static LocalizedString ParsePair(string text)
        {
            return new LocalizedString(text);
        }
    }
}
