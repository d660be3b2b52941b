/*
 * States of the hotkey capture panel.
 */
namespace Core
{
    public enum CaptureState
    {
        None,
        NoHotkey,
        WaitCaptureKey,
        HotkeyCaptured,
        UserSetting
    }
}
