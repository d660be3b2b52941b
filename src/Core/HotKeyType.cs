/*
 * Where a hotkey comes from: the keyboard (the default) or a controller's buttons.
 */
namespace Core
{
    internal enum HotKeyType
    {
        OrdinaryKey,
        XboxControler
    }
}
