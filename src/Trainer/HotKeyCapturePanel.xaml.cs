/*
 * Drives a capture state machine behind the panel. Clicking the overlay starts HotKeyCapture, and
 * leaving it while capturing falls back to Begin. A completed capture is kept as HotKey and shown
 * as text, with the Try button visible. Every assignment to State, even of the same value, reruns
 * UpdateState and then raises StateChanged, so the display and the capture hook always follow the
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Trainer
{
    public partial class HotKeyCapturePanel : UserControl
    {
        public enum CpatureState
        {
            Begin,
            Captureing,
            Complete,
            Cancel
        }

        public delegate void StateChangedHandler(CpatureState state);

        private readonly HotKeyCapture _hotKeyCapture;
        private CpatureState _state;

        public HotKeyCapturePanel()
        {
            InitializeComponent();
            _hotKeyCapture = new HotKeyCapture();
            _hotKeyCapture.Complete += HotKeyCapture_Complete;
            // State is set last because UpdateState touches TipBox, TryButton and _hotKeyCapture,
            // which must already exist.
            State = CpatureState.Begin;
        }

        public CpatureState State
        {
            get { return _state; }
            set
            {
                _state = value;
                UpdateState();
                StateChanged?.Invoke(_state);
            }
        }

        internal HotKey HotKey { get; private set; }

        public event StateChangedHandler StateChanged;

        private void HotKeyCapture_Complete(ModifierKey modifierKeys, int keyCode, int scanCode)
        {
            // HotKey is assigned before State so the Complete case of UpdateState can render it;
            // the capture's own Stop call afterwards returns early because this state change
            // already stopped it.
            HotKey = new HotKey(null) {ModifierKeys = modifierKeys, KeyCode = keyCode, ScanCode = scanCode};
            State = CpatureState.Complete;
        }

        private void UpdateState()
        {
            switch (State)
            {
                case CpatureState.Begin:
                    HotKey = null;
                    TipBox.Text = "点击这里更改热键";
                    TryButton.Visibility = Visibility.Hidden;
                    _hotKeyCapture.Stop();
                    break;
                case CpatureState.Captureing:
                    TipBox.Text = "现在按下你的热键";
                    TryButton.Visibility = Visibility.Hidden;
                    _hotKeyCapture.Start();
                    break;
                case CpatureState.Complete:
                    TipBox.Text = HotKey.ToString();
                    TryButton.Visibility = Visibility.Visible;
                    _hotKeyCapture.Stop();
                    break;
                case CpatureState.Cancel:
                    HotKey = null;
                    TipBox.Text = "点击这里更改热键";
                    TryButton.Visibility = Visibility.Hidden;
                    _hotKeyCapture.Stop();
                    break;
            }
        }

        private void TipBox_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the text does not overwrite a finished hotkey; from Complete only the Try
            // button restarts capture.
            if (State == CpatureState.Complete)
                return;
            State = CpatureState.Captureing;
        }

        private void TipBox_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Moving the mouse off the panel mid-capture abandons it, and Begin clears HotKey.
            if (State == CpatureState.Captureing)
            {
                State = CpatureState.Begin;
            }
        }

        private void Try_OnClick(object sender, MouseButtonEventArgs e)
        {
            State = CpatureState.Captureing;
        }
    }
}
