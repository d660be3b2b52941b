/*
 * Keeps one process-wide registry of hotkeys and routes keyboard hook and gamepad events to them.
 * Keyboard hotkeys live in a flat array indexed by modifier flags and virtual-key code. Gamepad
 * buttons live in two dictionaries, split by whether the code is a defined Xbutton value. Key-down
 * events OR the held modifier flags into a shared field and remember a matched hotkey. The next
 * key event runs that hotkey's action and re-sends key-downs for held modifiers the system reports
 * as up, and key-up clears that modifier's flag. Enabling or disabling any hotkey can start or
 * stop the gamepad poller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Trainer;

namespace Core
{
    internal class HotkeyManager
    {
        /// <summary>
        /// Modifier flag for each virtual-key code, taken from ModifierKeyMap's 256-entry table;
        /// non-modifier keys map to None.
        /// </summary>
        private static readonly IReadOnlyList<ModifierKey> modifierTable;
        /// <summary>
        /// Single instance, created lazily by GetInstance.
        /// </summary>
        private static HotkeyManager instance;
        /// <summary>
        /// Every defined Xbutton value; a button code found here is stored in xButtonHotKeys, and
        /// any other code goes to combinationHotKeys.
        /// </summary>
        private static readonly List<Xbutton> xButtons;
        /// <summary>
        /// Keyboard hotkeys indexed by GetHotKeyIndex, so each modifier combination owns its own
        /// 512-slot block.
        /// </summary>
        private readonly HotKey[] hotKeys;
        private readonly Dictionary<Xbutton, HotKey> combinationHotKeys;
        private readonly Dictionary<Xbutton, HotKey> xButtonHotKeys;
        /// <summary>
        /// Hotkey matched by the last key-down and not yet acted on; the following key event
        /// executes it and then clears it.
        /// </summary>
        private HotKey currentHotKey;
        /// <summary>
        /// Modifier flags currently held; key-down adds a flag and key-up removes it, both looked
        /// up in modifierTable.
        /// </summary>
        private ModifierKey heldModifiers;
        private Dispatcher dispatcher;

        private HotkeyManager()
        {
            combinationHotKeys = new Dictionary<Xbutton, HotKey>();
            xButtonHotKeys = new Dictionary<Xbutton, HotKey>();
            var maxModifier = Enum.GetValues(typeof(ModifierKey)).Cast<int>().Max();
            // The array gets one 512-slot block per set of held flags, which reach twice the
            // largest ModifierKey value less one; for example, a largest value of 128 gives
            // 131072 slots.
            hotKeys = new HotKey[512 * maxModifier * 2];

            // Because the constructor subscribes, the first GetInstance call is what wires the
            // keyboard hook and gamepad events.
            RegisterEvents();
        }

        /// <summary>
        /// Gets or sets the dispatcher on which gamepad button actions are invoked.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
            set { dispatcher = value; }
        }

        public static HotkeyManager GetInstance()
        {
            // Creates the instance on the first call without locking; later calls return the same
            // object.
            return instance ?? (instance = new HotkeyManager());
        }

        /// <summary>
        /// Registers a new hotkey.
        /// </summary>
        /// <param name="h"></param>
        public void RegisterHotkey(HotKey h)
        {
            if (h.IsEmpty())
                return;

            // Every registered hotkey reports enable changes to HotKey_EnabledChanged, which
            // decides whether the gamepad poller runs.
            h.AddEnabledChangedHandler(HotKey_EnabledChanged);

            if (h.GetHotKeyType() == HotKeyType.OrdinaryKey)
            {
                // The same modifier and key code always give the same slot, so a new hotkey
                // replaces the old one; the old one is told it was released before the new one is
                // raised as pressed.
                var index = GetHotKeyIndex((int)h.GetModifier(), h.KeyCode, h.GetOemCode());
                // Remove the old hotkey
                hotKeys[index]?.RaiseReleased();

                // Add the new hotkey
                hotKeys[index] = h;
                h.RaisePressed();
                return;
            }

            HotKey existingHotKey;
            // Replacing an existing button entry raises Released on the old hotkey and stores the
            // new one without raising Pressed; only a first entry raises Pressed.
            if (IsXButton((Xbutton)h.KeyCode))
            {
                if (xButtonHotKeys.TryGetValue((Xbutton)h.KeyCode, out existingHotKey))
                {
                    existingHotKey.RaiseReleased();
                    xButtonHotKeys[(Xbutton)h.KeyCode] = h;
                }
                else
                {
                    xButtonHotKeys.Add((Xbutton)h.KeyCode, h);
                    h.RaisePressed();
                }
                return;
            }

            // Same replace-or-add rule as for Xbutton codes, applied to codes outside the Xbutton
            // set.
            if (combinationHotKeys.TryGetValue((Xbutton)h.KeyCode, out existingHotKey))
            {
                existingHotKey.RaiseReleased();
                combinationHotKeys[(Xbutton)h.KeyCode] = h;
                return;
            }

            combinationHotKeys.Add((Xbutton)h.KeyCode, h);
            h.RaisePressed();
        }

        /// <summary>
        /// Occurs when a hotkey is enabled or disabled; starts or stops gamepad polling.
        /// </summary>
        /// <param name="enabled"></param>
        private void HotKey_EnabledChanged(bool enabled)
        {
            var poller = GamepadPoller.Instance();
            // Returns at once when the poller's running state already equals the reported flag;
            // for example, enabling a hotkey while polling is already on stops here.
            if (poller.IsPolling() == enabled)
                return;

            // Otherwise polling runs exactly when at least one gamepad hotkey is enabled, no
            // matter which hotkey raised the change.
            var hasHotkeys = combinationHotKeys.Values.Any(key => key.Enable)
                || xButtonHotKeys.Values.Any(key => key.Enable);
            if (hasHotkeys)
                poller.Start();
            else
                poller.Stop();
        }

        /// <summary>
        /// Unregisters a hotkey.
        /// </summary>
        /// <param name="hk"></param>
        public void UnregisterHotkey(HotKey hk)
        {
            if (hk.IsEmpty())
                return;

            if (hk.GetHotKeyType() == HotKeyType.OrdinaryKey)
            {
                // Releases and clears whatever hotkey holds this slot, even if it is a different
                // object bound to the same combination.
                var index = GetHotKeyIndex((int)hk.GetModifier(), hk.KeyCode, hk.GetOemCode());
                hotKeys[index]?.RaiseReleased();
                hotKeys[index] = null;
            }
            else
            {
                if (IsXButton((Xbutton)hk.KeyCode))
                {
                    HotKey existingHotKey;
                    if (xButtonHotKeys.TryGetValue((Xbutton)hk.KeyCode, out existingHotKey))
                    {
                        xButtonHotKeys.Remove((Xbutton)hk.KeyCode);
                        existingHotKey.RaiseReleased();
                    }
                }
                else
                {
                    HotKey existingHotKey;
                    if (combinationHotKeys.TryGetValue((Xbutton)hk.KeyCode, out existingHotKey))
                    {
                        combinationHotKeys.Remove((Xbutton)hk.KeyCode);
                        existingHotKey.RaiseReleased();
                    }
                }
            }

            // The enable-change handler is detached in every branch, including when no matching
            // entry was found.
            hk.RemoveEnabledChangedHandler(HotKey_EnabledChanged);
        }

        /// <summary>
        /// Gets the index of hotKeys for the specified virtual-key code.
        /// </summary>
        /// <param name="modifiers"></param>
        /// <param name="virtualKeyCode"></param>
        /// <param name="oemCode"></param>
        /// <returns>hotKeys index</returns>
        private static int GetHotKeyIndex(int modifiers, int virtualKeyCode, int oemCode)
        {
            // Example: modifier flags 3 with virtual key 0x41 give 3*512+65 = 1601. Only key code
            // 0xff adds the OEM code, so keys that share 0xff are told apart by it.
            return (modifiers * 512) + virtualKeyCode
                    + (virtualKeyCode == 0xff ? oemCode : 0);
        }

        /// <summary>
        /// Occurs when a key is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hook_KeyDown(object sender, KeyHookEventArgs e)
        {
            // Injected and active-state events are ignored and leave heldModifiers and
            // currentHotKey unchanged.
            if (e.IsInjected())
                return;

            if (Global.GlobalKeyCapture)
                return;

            if (e.KeyValue < 512)
            {
                var m = modifierTable[e.KeyValue];

                // Modifier keys add their flag; other keys map to None and leave heldModifiers
                // unchanged.
                heldModifiers |= m;

                if (m == ModifierKey.None)
                {
                    // Looks up the combination of held modifiers, key code and the event's scan
                    // code.
                    var index = GetHotKeyIndex((int)heldModifiers, e.KeyValue, e.GetScanCode());

                    var hotKey = hotKeys[index];
                    if (hotKey != null)
                    {
                        if (hotKey.Enable)
                            hotKey.NotifyModifierChanged(heldModifiers);

                        currentHotKey = hotKey;

                        // A match is marked handled and returns early, so currentHotKey survives
                        // until the next key event.
                        e.SetHandled(true);
                        return;
                    }
                }

                // Reached for a modifier key or an unmatched key. A pending hotkey runs its action
                // with the held modifiers, then each held modifier key that GetKeyState reports as
                // up gets a simulated key-down.
                if (currentHotKey != null)
                {
                    if (currentHotKey.Enable)
                        currentHotKey.ExecuteAction(heldModifiers);

                    foreach (var el in ModifierKeyMap.GetKeysForModifier(heldModifiers))
                    {
                        if (!KeyboardSimulator.IsKeyDown(el))
                            KeyboardSimulator.SendKeyDown(el);
                    }
                }
            }
            // Cleared on every path that does not return early, including key codes of 512 and
            // above.
            currentHotKey = null;
        }

        /// <summary>
        /// Occurs when a key is released.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hook_KeyUp(object sender, KeyHookEventArgs e)
        {
            if (e.IsInjected())
                return;

            if (Global.GlobalKeyCapture)
                return;

            // Codes of 512 or more leave heldModifiers and currentHotKey untouched.
            if (e.KeyValue >= 512)
                return;

            var m = modifierTable[e.KeyValue];

            if (currentHotKey != null)
            {
                if (currentHotKey.Enable)
                    currentHotKey.ExecuteAction(heldModifiers);

                // Only the event whose key code and scan code equal the hotkey's key code and OEM
                // code is marked handled.
                if (currentHotKey.KeyCode == e.KeyValue
                    && currentHotKey.GetOemCode() == e.GetScanCode())
                {
                    e.SetHandled(true);
                }

                // When the hotkey's modifiers include either Windows key, a full Left Ctrl press
                // and release is sent after the action.
                if ((currentHotKey.GetModifier() & (ModifierKey.LWin | ModifierKey.RWin)) != 0)
                    KeyboardSimulator.SendKeyPress(Keys.LControlKey);

                foreach (var el in ModifierKeyMap.GetKeysForModifier(heldModifiers))
                {
                    if (!KeyboardSimulator.IsKeyDown(el))
                        KeyboardSimulator.SendKeyDown(el);
                }

                currentHotKey = null;
            }

            // The released key's flag is removed last, so the action and the re-sent key-downs
            // above still see it as held.
            heldModifiers &= ~m;
        }

        /// <summary>
        /// Hook_KeyDown is attached through SubscribeKeyDown and Hook_KeyUp through SubscribeKeyUp.
        /// Tapped buttons are looked up in combinationHotKeys and Pressed buttons in
        /// xButtonHotKeys.
        /// </summary>
        private void RegisterEvents()
        {
            KeyboardHook.SubscribeKeyDown(Hook_KeyDown);
            KeyboardHook.SubscribeKeyUp(Hook_KeyUp);
            GamepadPoller.Instance().Tapped += Poller_Tapped;
            GamepadPoller.Instance().Pressed += Poller_Pressed;
        }

        private bool IsXButton(Xbutton button)
        {
            // Linear search over all defined Xbutton values.
            foreach (var xButton in xButtons)
            {
                if (button == xButton)
                    return true;
            }

            return false;
        }

        private void Poller_Pressed(Xbutton button)
        {
            HotKey hk;
            if (xButtonHotKeys.TryGetValue(button, out hk)
                && hk.Enable)
            {
                // Invoke runs the action on the dispatcher's thread and waits for it to finish.
                // Dispatcher starts out null, so it must be set before gamepad events arrive.
                Dispatcher.Invoke(() => hk.ExecuteAction(ModifierKey.None));
            }
        }

        private void Poller_Tapped(Xbutton button)
        {
            HotKey hk;
            if (combinationHotKeys.TryGetValue(button, out hk)
                && hk.Enable)
            {
                Dispatcher.Invoke(() => hk.ExecuteAction(ModifierKey.None));
            }
        }

        static HotkeyManager()
        {
            // Calling GetModifierTable runs ModifierKeyMap's static constructor first, so its
            // bindings exist before the table is built.
            modifierTable = ModifierKeyMap.GetModifierTable();
            xButtons = Enum.GetValues(typeof(Xbutton)).Cast<Xbutton>().ToList();
        }
    }
}
