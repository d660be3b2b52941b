/*
 * Records one key combination from the global keyboard hooks. While running it swallows every key
 * event and tracks which modifier keys are held. When a non-modifier key is released, it reports
 * the held modifiers with that key's code and scan code, then unhooks itself. Start and Stop are
 * idempotent, and Global.GlobalKeyCapture stays true while running so the controller ignores keys.
 */
using System.Collections.Generic;
using Core;

namespace Trainer
{
    internal class HotKeyCapture
    {
        public delegate void CaptureComplete(ModifierKey modifierKeys, int keyCode, int scanCode);

        private static readonly IReadOnlyList<ModifierKey> ModifierTable = ModifierKeyMap.GetModifierTable();
        private ModifierKey _modifierKeys;
        private bool _running;

        public event CaptureComplete Complete;

        public void Start()
        {
            if (_running) return;
            Global.GlobalKeyCapture = true;
            _running = true;
            _modifierKeys = ModifierKey.None;
            KeyboardHook.SubscribeKeyDown(OnKeyDown);
            KeyboardHook.SubscribeKeyUp(OnKeyUp);
        }

        public void Stop()
        {
            if (!_running) return;
            Global.GlobalKeyCapture = false;
            _running = false;
            KeyboardHook.UnsubscribeKeyDown(OnKeyDown);
            KeyboardHook.UnsubscribeKeyUp(OnKeyUp);
        }

        private void OnKeyDown(object sender, KeyHookEventArgs e)
        {
            if (_running) e.SetHandled(true);
            else return;
            if (e.KeyValue < 256)
                _modifierKeys |= ModifierTable[e.KeyValue];
        }

        private void OnKeyUp(object sender, KeyHookEventArgs e)
        {
            if (_running) e.SetHandled(true);
            else return;
            if (e.KeyValue < 256)
            {
                // A modifier released before the main key loses its bit first, so only modifiers
                // still held when the main key comes up are reported.
                var upkey = ModifierTable[e.KeyValue];
                _modifierKeys &= ~upkey;
                if (upkey == ModifierKey.None)
                {
                    Complete?.Invoke(_modifierKeys, e.KeyValue, e.GetScanCode());
                    Stop();
                }
            }
        }
    }
}
