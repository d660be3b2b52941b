/*
 * Process-wide state shared by the hotkey classes.
 */
namespace Trainer
{
    internal static class Global
    {
        /// <summary>
        /// True while a key capture is running; the hotkey managers then let every key pass.
        /// </summary>
        public static bool GlobalKeyCapture;
    }
}
