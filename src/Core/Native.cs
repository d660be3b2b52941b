/*
 * Supplies the low-level pieces the hotkey manager relies on: keyboard state queries and key
 * simulation through Win32 SendInput, the event arguments passed by the keyboard hook, and the
 * table linking left and right modifier keys to ModifierKey flags. KeyboardSimulator reads state
 * with GetKeyState or GetAsyncKeyState and builds INPUT records whose scan code comes from
 * MapVirtualKey. KeyHookEventArgs carries key data, scan code and the injected flag in, and lets
 * handlers report handled or suppressed back out. ModifierKeyMap keeps eight fixed bindings and
 * derives from them both a lookup table by virtual-key code and key lists for a set of flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Trainer;

namespace Core
{
    internal static class KeyboardSimulator
    {
        /// <summary>
        /// INPUT_KEYBOARD, the SendInput record type for keyboard events.
        /// </summary>
        private const uint InputKeyboard = 1;
        /// <summary>
        /// KEYEVENTF_KEYUP; a dwFlags value of 0 means key down.
        /// </summary>
        private const uint KeyEventKeyUp = 2;

        /// <summary>
        /// Set to true just before each SendInput call here and back to false right after it
        /// returns.
        /// </summary>
        public static bool IsSimulating;

        /// <summary>
        /// Whether a key is pressed at the moment of the call.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>true or false</returns>
        public static bool IsKeyDownNow(Keys key)
        {
            // GetAsyncKeyState sets the sign bit of its short result while the key is physically
            // down at this moment, so a negative value means pressed.
            return NativeMethods.GetAsyncKeyState((ushort)key) < 0;
        }

        /// <summary>
        /// Whether a key is pressed.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>true or false</returns>
        public static bool IsKeyDown(Keys key)
        {
            // GetKeyState reports the key state seen by the calling thread's message queue, which
            // can lag behind the physical keyboard; here too the sign bit means down.
            return NativeMethods.GetKeyState((ushort)key) < 0;
        }

        /// <summary>
        /// Whether a key is toggled on.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>true or false</returns>
        public static bool IsKeyToggled(Keys key)
        {
            // Bit 0 of GetKeyState is the toggle state, for example Caps Lock being on.
            return (NativeMethods.GetKeyState((ushort)key) & 1) == 1;
        }

        /// <summary>
        /// Simulates a key being pressed down.
        /// </summary>
        /// <param name="key"></param>
        public static void SendKeyDown(Keys key)
        {
            // Mapping type 0 makes MapVirtualKey turn the virtual-key code into a scan code, so
            // the record carries both; dwFlags 0 makes it a key-down.
            var down = new NativeInput()
            {
                type = InputKeyboard,
                u = new INPUT_Content()
                {
                    ki = new KEYBDINPUT()
                    {
                        wVk = (ushort)key,
                        wScan = (ushort)NativeMethods.MapVirtualKey((uint)key, 0),
                        dwFlags = 0,
                        time = 0,
                        dwExtraInfo = IntPtr.Zero
                    }
                }
            };

            var array = new NativeInput[] { down };

            IsSimulating = true;
            // SendInput returns how many records it inserted; 0 means none were inserted, which
            // throws below.
            uint result = NativeMethods.SendInput(1, array, Marshal.SizeOf(typeof(NativeInput)));
            IsSimulating = false;

            if (result == 0)
                throw new Exception(string.Format("The key down simulation for {0} was not successful.", key));
        }

        /// <summary>
        /// Simulates a key press and release.
        /// </summary>
        /// <param name="key"></param>
        public static void SendKeyPress(Keys key)
        {
            // One scan code serves both the press and the release record.
            ushort code = (ushort)NativeMethods.MapVirtualKey((uint)key, 0);

            var down = new NativeInput()
            {
                type = InputKeyboard,
                u = new INPUT_Content()
                {
                    ki = new KEYBDINPUT()
                    {
                        wVk = (ushort)key,
                        wScan = code,
                        dwFlags = 0,
                        time = 0,
                        dwExtraInfo = IntPtr.Zero
                    }
                }
            };

            // The release record differs from the press only by the key-up flag.
            var up = new NativeInput()
            {
                type = InputKeyboard,
                u = new INPUT_Content()
                {
                    ki = new KEYBDINPUT()
                    {
                        wVk = (ushort)key,
                        wScan = code,
                        dwFlags = KeyEventKeyUp,
                        time = 0,
                        dwExtraInfo = IntPtr.Zero
                    }
                }
            };

            var array = new NativeInput[] { down, up };

            IsSimulating = true;
            // Both records go in one SendInput call, so no other input is inserted between press
            // and release. Only a result of 0 throws, so a result of 1 passes without an error.
            uint result = NativeMethods.SendInput(2, array, Marshal.SizeOf(typeof(NativeInput)));
            IsSimulating = false;

            if (result == 0)
                throw new Exception(string.Format("The key press simulation for {0} was not successful.", key));
        }
    }

    /// <summary>
    /// Carries one hook event in both directions: key data, scan code and the injected flag are
    /// fixed at construction, while handled and suppressed are set by handlers.
    /// </summary>
    internal class KeyHookEventArgs : EventArgs
    {
        private bool isSuppressed;
        private readonly int scanCode;
        private readonly bool isInjected;
        private bool isHandled;
        private readonly Keys keyData;

        /// <summary>
        /// injected defaults to false when the hook does not pass it.
        /// </summary>
        public KeyHookEventArgs(Keys keyData, int scanCode, bool injected = false)
        {
            this.scanCode = scanCode;
            isInjected = injected;
            this.keyData = keyData;
        }

        /// <summary>
        /// Gets the scan code of this event.
        /// </summary>
        public int GetScanCode()
        {
            return scanCode;
        }

        /// <summary>
        /// Indicates whether the event was injected.
        /// </summary>
        public bool IsInjected()
        {
            return isInjected;
        }

        /// <summary>
        /// Indicates whether the Alt key was pressed.
        /// </summary>
        public virtual bool AltDown
        {
            get
            {
                // KeyData holds the key code in its low 16 bits, with modifier flags such as Alt,
                // Control and Shift above them.
                return (KeyData & Keys.Alt) == Keys.Alt;
            }
        }

        /// <summary>
        /// Indicates whether the CTRL key was pressed.
        /// </summary>
        public bool Control
        {
            get
            {
                return (KeyData & Keys.Control) == Keys.Control;
            }
        }

        /// <summary>
        /// Indicates whether the event was handled.
        /// </summary>
        public bool IsHandled()
        {
            return isHandled;
        }

        /// <summary>
        /// Sets whether the event was handled.
        /// </summary>
        /// <param name="value"></param>
        public void SetHandled(bool value)
        {
            isHandled = value;
        }

        /// <summary>
        /// Gets the virtual-key code.
        /// </summary>
        public Keys KeyCode
        {
            get
            {
                // Masks off the modifier bits; a value that is not a named Keys member yields
                // None.
                Keys keyCode = KeyData & Keys.KeyCode;
                return Enum.IsDefined(typeof(Keys), keyCode)
                        ? keyCode : Keys.None;
            }
        }

        /// <summary>
        /// Gets the virtual-key code as an int value.
        /// </summary>
        public int KeyValue
        {
            get
            {
                // Low 16 bits of KeyData; for example, Keys.A combined with Control gives 65,
                // which the hotkey manager uses as its table index.
                return (int)KeyData & 0xffff;
            }
        }

        /// <summary>
        /// Gets the key data of this event.
        /// </summary>
        public Keys KeyData
        {
            get
            {
                return keyData;
            }
        }

        /// <summary>
        /// Gets the state of the modifier keys.
        /// </summary>
        public Keys GetModifierFlags()
        {
            // Keeps only the Alt, Control and Shift bits, dropping the key code.
            return KeyData & Keys.Modifiers;
        }

        /// <summary>
        /// Indicates whether the SHIFT key was pressed.
        /// </summary>
        public virtual bool Shift
        {
            get
            {
                return (KeyData & Keys.Shift) == Keys.Shift;
            }
        }

        /// <summary>
        /// Indicates whether the event is suppressed.
        /// </summary>
        public bool IsSuppressed()
        {
            return isSuppressed;
        }

        /// <summary>
        /// Sets whether the event is suppressed; a suppressed event is also handled.
        /// </summary>
        /// <param name="v"></param>
        public void SetSuppressed(bool v)
        {
            // Suppressing an event also marks it handled, and clearing suppression clears handled
            // as well.
            isSuppressed = v;
            SetHandled(v);
        }

        /// <summary>
        /// Displays the state of all properties.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Lists Alt, Control, key code, key value, key data and Shift; scan code, injected,
            // handled and suppressed are left out.
            return $"Alt: {AltDown}, " +
                $"{nameof(Control)}: {Control}, " +
                $"{nameof(KeyCode)}: {KeyCode}, " +
                $"{nameof(KeyValue)}: {KeyValue}, " +
                $"{nameof(KeyData)}: {KeyData}, " +
                $"{nameof(Shift)}: {Shift}";
        }
    }

    /// <summary>
    /// Links one physical modifier key to its ModifierKey flag; the static members hold the eight
    /// fixed bindings and a lookup table derived from them.
    /// </summary>
    internal class ModifierKeyMap
    {
        /// <summary>
        /// Cached result of BuildModifierTable, built on the first GetModifierTable call.
        /// </summary>
        private static IReadOnlyList<ModifierKey> modifierTable;

        private static readonly IReadOnlyList<ModifierKeyMap> maps;

        private readonly Keys key;
        private readonly ModifierKey modifiers;

        /// <summary>
        /// Maps the given parameters.
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="mods"></param>
        public ModifierKeyMap(Keys keys, ModifierKey mods)
        {
            key = keys;
            modifiers = mods;
        }

        /// <summary>
        /// Gets the virtual-key code of this mapping.
        /// </summary>
        /// <returns>The virtual-key code.</returns>
        public Keys GetKey()
        {
            return key;
        }

        /// <summary>
        /// Gets the modifier flag of this mapping.
        /// </summary>
        public ModifierKey To
        {
            get
            {
                return modifiers;
            }
        }

        /// <summary>
        /// Gets the list of all the modifier keys with specified masked keys.
        /// </summary>
        /// <param name="m"></param>
        /// <returns>List of all masked keys.</returns>
        public static IEnumerable<Keys> GetKeysForModifier(ModifierKey m)
        {
            // Returns, in binding order, the key of every binding whose flag is contained in m;
            // for example, LCtrl|LShift yields LControlKey and LShiftKey.
            return GetBindings().Where(map => m.HasFlag(map.To))
                        .Select(map => map.GetKey());
        }

        /// <summary>
        /// Gets the list of all the modifier keys which are different from the specified one.
        /// </summary>
        /// <param name="m"></param>
        /// <returns>List of all masked keys.</returns>
        public static IEnumerable<Keys> GetKeysExcludingModifier(ModifierKey m)
        {
            // Complement of GetKeysForModifier: the keys whose flag is not fully contained in m.
            return GetBindings().Where(map => !m.HasFlag(map.To))
                        .Select(map => map.GetKey());
        }

        /// <summary>
        /// Maps a virtual-key code to each modifier key.
        /// </summary>
        /// <param name="bindings"></param>
        /// <returns>Returns the mapping of key code to each flag.</returns>
        public static IReadOnlyList<ModifierKey> BuildModifierTable(IEnumerable<ModifierKeyMap> bindings)
        {
            // Fills all 256 virtual-key codes with None, then writes each binding's flag at its
            // key's slot. A later binding for the same key overwrites an earlier one, and a key
            // code of 256 or more throws.
            var table = new List<ModifierKey>(256);
            for (int i = 0; i < 256; i++)
            {
                table.Add(ModifierKey.None);
            }

            foreach (var map in bindings)
            {
                table[(int)map.GetKey()] = map.To;
            }

            return table.AsReadOnly();
        }

        /// <summary>
        /// Gets the list of ModifierKey values.
        /// </summary>
        /// <returns>List of ModifierKey values.</returns>
        public static IReadOnlyList<ModifierKey> GetModifierTable()
        {
            // Builds the table once and caches it; later calls return the same list.
            return modifierTable ?? (modifierTable = BuildModifierTable(maps));
        }

        /// <summary>
        /// Gets the list of all the modifier keys for this library.
        /// </summary>
        /// <returns>List of all masked keys.</returns>
        public static IReadOnlyList<ModifierKeyMap> GetBindings()
        {
            return maps;
        }

        static ModifierKeyMap()
        {
            // Left and right variants of Ctrl, Shift, Alt and Windows each get their own flag, so
            // the table and the key lists can tell them apart.
            maps = new List<ModifierKeyMap>
            {
                new ModifierKeyMap(Keys.LControlKey, ModifierKey.LCtrl),
                new ModifierKeyMap(Keys.RControlKey, ModifierKey.RCtrl),
                new ModifierKeyMap(Keys.LShiftKey, ModifierKey.LShift),
                new ModifierKeyMap(Keys.RShiftKey, ModifierKey.RShift),
                new ModifierKeyMap(Keys.LMenu, ModifierKey.LAlt),
                new ModifierKeyMap(Keys.RMenu, ModifierKey.RAlt),
                new ModifierKeyMap(Keys.LWin, ModifierKey.LWin),
                new ModifierKeyMap(Keys.RWin, ModifierKey.RWin)
            }.AsReadOnly();
        }
    }
}
