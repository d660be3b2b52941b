/*
 * Holds one key combination as modifier flags, virtual key code and scan code, plus an optional
 * command executor that runs when the controller reports the key released. Equality and hashing
 * use all three key fields. The controller calls Registered and UnRegistered to raise the matching
 * events.
 */
using System;
using System.Text;

namespace Trainer
{
    internal class HotKey
    {
        private readonly ICommandExecuteor _executeor;

        public HotKey(ICommandExecuteor executeor)
        {
            _executeor = executeor;
        }

        public ModifierKey ModifierKeys { get; set; }

        public int KeyCode { get; set; }

        public int ScanCode { get; set; }

        public event Action OnRegistered;
        public event Action OnUnRegistered;

        public void OnDown(ModifierKey modifierKeys)
        {
        }

        public void OnUp(ModifierKey modifierKeys)
        {
            // With a null executor, as the capture panel builds them, releasing does nothing.
            _executeor?.Execute();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is HotKey)) return false;
            return Equals((HotKey) obj);
        }

        protected bool Equals(HotKey other)
        {
            return ModifierKeys == other.ModifierKeys && KeyCode == other.KeyCode && ScanCode == other.ScanCode;
        }

        public override int GetHashCode()
        {
            return ((int) ModifierKeys*397 ^ KeyCode)*397 ^ ScanCode;
        }

        public override string ToString()
        {
            // All three fields at zero mean no key is set and yield a fixed placeholder text.
            if (ModifierKeys == ModifierKey.None && KeyCode == 0 && ScanCode == 0)
                return "未设置";

            var builder = new StringBuilder();
            if (ModifierKeys != ModifierKey.None)
            {
                foreach (ModifierKey item in Enum.GetValues(typeof (ModifierKey)))
                {
                    if (item == ModifierKey.None)
                        continue;
                    // Every member whose bits are all present is written with a trailing plus, in
                    // Enum.GetValues order; e.g. LWin with key code 255 and scan code 86 gives
                    // LWin+OemKey:[86].
                    if ((item & ModifierKeys) == item)
                    {
                        builder.Append(item);
                        builder.Append("+");
                    }
                }
            }
            if (KeyCode == 255)
            {
                builder.AppendFormat("OemKey:[{0}]", ScanCode);
            }
            else
            {
                builder.Append((Keys) KeyCode);
            }
            return builder.ToString();
        }

        public void Registered()
        {
            OnRegistered?.Invoke();
        }

        public void UnRegistered()
        {
            OnUnRegistered?.Invoke();
        }
    }
}
