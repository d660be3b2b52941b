/*
 * Listens for the next hotkey while started: a key combination through HotKeyCapture, and
 * controller buttons through the gamepad poller's Tapped event. Start runs the poller if it is not
 * already polling, and Stop stops it only if Start did. Start and Stop are idempotent.
 */
using Trainer;

namespace Core
{
    internal class HotKeyListener
    {
        public delegate void HotKeyCombinationHandler(ModifierKey modifier, int keyCode, int oemKeyCode);

        public delegate void XButtonEventHandler(Xbutton button);

        private readonly HotKeyCapture hotKeyCapture;
        private HotKeyCombinationHandler combinationPressed;
        private XButtonEventHandler xButtonPressed;
        private bool started;
        private bool startedPoller;

        public HotKeyListener()
        {
            hotKeyCapture = new HotKeyCapture();
            hotKeyCapture.Complete += OnCaptureComplete;
        }

        public void AddCombinationPressed(HotKeyCombinationHandler handler)
        {
            combinationPressed += handler;
        }

        public void AddXButtonPressed(XButtonEventHandler handler)
        {
            xButtonPressed += handler;
        }

        public void Start()
        {
            if (started)
                return;
            started = true;
            hotKeyCapture.Start();
            var poller = GamepadPoller.Instance();
            poller.Tapped += OnTapped;
            startedPoller = !poller.IsPolling();
            if (startedPoller)
                poller.Start();
        }

        public void Stop()
        {
            if (!started)
                return;
            started = false;
            hotKeyCapture.Stop();
            var poller = GamepadPoller.Instance();
            poller.Tapped -= OnTapped;
            if (startedPoller)
                poller.Stop();
            startedPoller = false;
        }

        private void OnCaptureComplete(ModifierKey modifierKeys, int keyCode, int scanCode)
        {
            combinationPressed?.Invoke(modifierKeys, keyCode, scanCode);
        }

        private void OnTapped(Xbutton button)
        {
            xButtonPressed?.Invoke(button);
        }
    }
}
