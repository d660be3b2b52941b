/*
 * Polls the first XInput controller on a background thread while started. Pressed is raised for
 * each button that goes down. Tapped is raised once every button is up again, with all the
 * buttons held since the first went down, so LB, then A, then both released give Pressed(LB),
 * Pressed(A) and Tapped(LB|A). A trigger past XInput's threshold counts as LT or RT.
 */
using System;
using System.Threading;
using Trainer;

namespace Core
{
    internal class GamepadPoller
    {
        public delegate void ButtonEventHandler(Xbutton button);

        /// <summary>
        /// XINPUT_GAMEPAD_TRIGGER_THRESHOLD.
        /// </summary>
        private const int TriggerThreshold = 30;
        private const int PollInterval = 5;

        private static readonly Xbutton[] buttons = (Xbutton[])Enum.GetValues(typeof(Xbutton));
        private static GamepadPoller instance;

        /// <summary>
        /// A new token on every Start; a polling thread runs while its token is the current one,
        /// so Stop never waits for the thread and may be called from an event handler.
        /// </summary>
        private volatile object running;

        public event ButtonEventHandler Pressed;
        public event ButtonEventHandler Tapped;

        public static GamepadPoller Instance()
        {
            return instance ?? (instance = new GamepadPoller());
        }

        public bool IsPolling()
        {
            return running != null;
        }

        public void Start()
        {
            if (running != null)
                return;
            var token = new object();
            running = token;
            new Thread(() => Poll(token)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            running = null;
        }

        private void Poll(object token)
        {
            Xbutton held = 0;
            Xbutton tapped = 0;
            while (true)
            {
                var down = ReadButtons();
                if (running != token)
                    return;

                foreach (var button in buttons)
                {
                    if ((down & button) != 0 && (held & button) == 0)
                        Pressed?.Invoke(button);
                }

                held = down;
                tapped |= down;
                if (held == 0 && tapped != 0)
                {
                    Tapped?.Invoke(tapped);
                    tapped = 0;
                }

                Thread.Sleep(PollInterval);
            }
        }

        private static Xbutton ReadButtons()
        {
            XINPUT_STATE state;
            if (NativeMethods.XInputGetState(0, out state) != 0)
                return 0;

            var down = (Xbutton)state.Gamepad.wButtons;
            if (state.Gamepad.bLeftTrigger > TriggerThreshold)
                down |= Xbutton.LT;
            if (state.Gamepad.bRightTrigger > TriggerThreshold)
                down |= Xbutton.RT;
            return down;
        }
    }
}
