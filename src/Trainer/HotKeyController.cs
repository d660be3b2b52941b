/*
 * Keeps one process-wide table of registered hotkeys and watches every global key press and
 * release. On a non-modifier key down it looks up the slot for the held modifiers plus that key,
 * swallows a match and remembers it as pending. The pending hotkey's command runs on the next
 * release or the next other press, after which held modifiers are re-pressed by simulation. Events
 * it simulated itself, and all events during a capture, are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;

namespace Trainer
{
    internal class HotKeyController
    {
        private const int KeyCount = 512;

        private static HotKeyController _current;

        private readonly HotKey[] _hotKeys;

        private readonly int _modifierKeyCount;

        private HotKey _lastHotKey;

        private ModifierKey _modifierKeys;

        private HotKeyController()
        {
            // Held flags reach twice the largest value less one, so each key gets that many slots.
            _modifierKeyCount = Enum.GetValues(typeof (ModifierKey)).Cast<int>().Max()*2;
            _hotKeys = new HotKey[KeyCount*_modifierKeyCount];
            Register();
        }

        public static HotKeyController Current
        {
            // The instance is created on first access, and its constructor subscribes to the
            // hooks, so tracking starts then.
            get { return _current ?? (_current = new HotKeyController()); }
        }

        public void RegisterKey(HotKey hotKey)
        {
            var index = GetHotKeyIndex((int) hotKey.ModifierKeys, hotKey.KeyCode, hotKey.ScanCode);
            // A hotkey already in the slot is told it was replaced before the new one takes it
            // over.
            if (_hotKeys[index] != null)
                _hotKeys[index].UnRegistered();
            _hotKeys[index] = hotKey;
            hotKey.Registered();
        }

        public void UnRegisterKey(HotKey hotKey)
        {
            var index = GetHotKeyIndex((int) hotKey.ModifierKeys, hotKey.KeyCode, hotKey.ScanCode);
            if (_hotKeys[index] != null)
                _hotKeys[index].UnRegistered();
            _hotKeys[index] = null;
        }

        private int GetHotKeyIndex(int modifierKeys, int keyCode, int scanCode)
        {
            // Scan codes only distinguish keys whose virtual code is 255 and are dropped for any
            // other key. With M as twice the largest ModifierKey value, key code 65 with no
            // modifiers maps to 65*M, and code 255 with scan code 10 maps to 265*M plus the
            // modifier bits.
            if (keyCode != 255) scanCode = 0;
            return modifierKeys + (_modifierKeyCount*(keyCode + scanCode));
        }

        private void KeyDown(object sender, KeyHookEventArgs e)
        {
            // Simulated events are skipped so the modifier re-presses sent below do not feed back
            // into the tracking.
            if (e.IsInjected())
                return;
            if (Global.GlobalKeyCapture)
                return;
            if (e.KeyValue < KeyCount)
            {
                var key = ModifierTable[e.KeyValue];
                _modifierKeys = _modifierKeys | key;
                if (key == ModifierKey.None) // 正常键
                {
                    var index = GetHotKeyIndex((int) _modifierKeys, e.KeyValue, e.GetScanCode());
                    var hotKey = _hotKeys[index];
                    if (hotKey != null)
                    {
                        hotKey.OnDown(_modifierKeys);
                        // Returning keeps this as the pending hotkey, so auto-repeat of the same
                        // combination keeps hitting it without firing the command.
                        _lastHotKey = hotKey;
                        e.SetHandled(true);
                        return;
                    }
                }
                // Any other press while a hotkey is pending fires that hotkey first, then
                // re-presses each held modifier the simulator reports as up.
                if (_lastHotKey != null)
                {
                    _lastHotKey.OnUp(_modifierKeys);
                    foreach (var modifierKey in ModifierKeyMap.GetKeysForModifier(_modifierKeys))
                    {
                        if (!KeyboardSimulator.IsKeyDown(modifierKey))
                            KeyboardSimulator.SendKeyDown(modifierKey);
                    }
                }
            }
            _lastHotKey = null;
        }

        private void KeyUp(object sender, KeyHookEventArgs e)
        {
            if (e.IsInjected())
                return;
            if (Global.GlobalKeyCapture)
                return;
            if (e.KeyValue < KeyCount)
            {
                var key = ModifierTable[e.KeyValue];
                if (_lastHotKey != null)
                {
                    _lastHotKey.OnUp(_modifierKeys);
                    // Only the release of the hotkey's own key is swallowed; a modifier release
                    // still reaches other applications.
                    if (_lastHotKey.KeyCode == e.KeyValue && _lastHotKey.ScanCode == e.GetScanCode())
                    {
                        e.SetHandled(true);
                    }
                    // 要释放遗留的WIN按键，否则影响后面的其他应用
                    if ((_lastHotKey.ModifierKeys & (ModifierKey.LWin | ModifierKey.RWin)) != ModifierKey.None)
                    {
                        KeyboardSimulator.SendKeyPress(Keys.LControlKey);
                    }
                    foreach (var modifierKey in ModifierKeyMap.GetKeysForModifier(_modifierKeys))
                    {
                        if (!KeyboardSimulator.IsKeyDown(modifierKey))
                            KeyboardSimulator.SendKeyDown(modifierKey);
                    }
                    _lastHotKey = null;
                }
                // The released key's modifier bit is cleared last, after the restore loop has used
                // the full set.
                _modifierKeys = _modifierKeys & ~key;
            }
        }

        private void Register()
        {
            KeyboardHook.SubscribeKeyDown(KeyDown);
            KeyboardHook.SubscribeKeyUp(KeyUp);
        }

        private static readonly IReadOnlyList<ModifierKey> ModifierTable = ModifierKeyMap.GetModifierTable();
    }
}
