using System;
using System.Collections.Generic;
using Core;
using Trainer;
using Xunit;
using static Device;
using CoreHotKey = Core.HotKey;
using TrainerHotKey = Trainer.HotKey;

public class HotkeyManagerKeyboardTests
{
    private readonly HotkeyManager manager = HotkeyManager.GetInstance();
    private int runs;

    private CoreHotKey Register(ModifierKey modifier, Keys key, uint scan = 0)
    {
        var hotKey = new CoreHotKey(new Command(() => runs++)) { KeyCode = (int)key };
        hotKey.SetModifier(modifier);
        hotKey.SetOemCode((int)scan);
        manager.RegisterHotkey(hotKey);
        hotKey.Enable = true;
        return hotKey;
    }

    [Fact]
    public void HotkeyRunsOnceAndSwallowsItsKey()
    {
        var hotKey = Register(ModifierKey.LCtrl, Keys.F1, 59);
        Assert.False(Down(Keys.LControlKey));
        Assert.True(Down(Keys.F1, 59));
        Assert.Equal(0, runs);
        Assert.True(Up(Keys.F1, 59));
        Assert.False(Up(Keys.LControlKey));
        Assert.Equal(1, runs);
        manager.UnregisterHotkey(hotKey);
    }

    [Fact]
    public void DisabledUnregisteredSimulatedAndCapturedKeysDoNotRun()
    {
        var hotKey = Register(ModifierKey.LCtrl, Keys.F2);
        hotKey.Enable = false;
        Press(Keys.LControlKey, Keys.F2);
        hotKey.Enable = true;

        Down(Keys.LControlKey);
        KeyboardSimulator.SendKeyPress(Keys.F2);
        Up(Keys.LControlKey);

        Global.GlobalKeyCapture = true;
        try { Press(Keys.LControlKey, Keys.F2); }
        finally { Global.GlobalKeyCapture = false; }
        Assert.Equal(0, runs);

        manager.UnregisterHotkey(hotKey);
        Down(Keys.LControlKey);
        Assert.False(Down(Keys.F2));
        Up(Keys.F2);
        Up(Keys.LControlKey);
        Assert.Equal(0, runs);
    }

    [Fact]
    public void SecondHotkeyOnTheSameKeysReleasesTheFirst()
    {
        var first = Register(ModifierKey.LAlt, Keys.F3);
        var released = 0;
        first.AddReleasedHandler(() => released++);
        var second = Register(ModifierKey.LAlt, Keys.F3);
        Assert.Equal(1, released);
        manager.UnregisterHotkey(second);
    }

    [Fact]
    public void WinHotkeyIsFollowedBySimulatedLeftCtrlPress()
    {
        var hotKey = Register(ModifierKey.LWin, Keys.F4);
        using (var recorder = new KeyRecorder())
        {
            Press(Keys.LWin, Keys.F4);
            // The press is sent from the manager's handler, before the recorder sees F4 go up.
            Assert.Equal(new[] { "down LWin", "down F4", "down LControlKey injected", "up LControlKey injected", "up F4", "up LWin" }, recorder.Events);
        }
        Assert.Equal(1, runs);
        manager.UnregisterHotkey(hotKey);
    }

    [Fact]
    public void KeysWithRightWinHeldAreLookedUp()
    {
        Press(Keys.RWin, Keys.Z);
        var hotKey = Register(ModifierKey.RWin, Keys.A);
        Press(Keys.RWin, Keys.A);
        Assert.Equal(1, runs);
        manager.UnregisterHotkey(hotKey);
    }
}

public class KeyboardSimulatorTests
{
    [Fact]
    public void SentKeysReachTheHookAsInjectedAndChangeKeyState()
    {
        using (var recorder = new KeyRecorder())
        {
            KeyboardSimulator.SendKeyDown(Keys.F9);
            Assert.True(KeyboardSimulator.IsKeyDown(Keys.F9));
            KeyboardSimulator.SendKeyPress(Keys.F9);
            Assert.False(KeyboardSimulator.IsKeyDownNow(Keys.F9));
            Assert.Equal(new[] { "down F9 injected", "down F9 injected", "up F9 injected" }, recorder.Events);
        }
    }

    [Fact]
    public void ToggleFollowsPresses()
    {
        var toggled = KeyboardSimulator.IsKeyToggled(Keys.Scroll);
        Press(Keys.Scroll);
        Assert.NotEqual(toggled, KeyboardSimulator.IsKeyToggled(Keys.Scroll));
        Press(Keys.Scroll);
        Assert.Equal(toggled, KeyboardSimulator.IsKeyToggled(Keys.Scroll));
    }
}

public class HotKeyControllerTests
{
    private readonly HotKeyController controller = HotKeyController.Current;
    private readonly List<string> events = new List<string>();

    private TrainerHotKey Key(string name, ModifierKey modifiers, Keys key)
    {
        var hotKey = new TrainerHotKey(new Command(() => events.Add(name + " ran"))) { ModifierKeys = modifiers, KeyCode = (int)key };
        hotKey.OnRegistered += () => events.Add(name + " registered");
        hotKey.OnUnRegistered += () => events.Add(name + " unregistered");
        return hotKey;
    }

    [Fact]
    public void CommandRunsOnceOnRelease()
    {
        var first = Key("first", ModifierKey.LCtrl, Keys.F5);
        controller.RegisterKey(first);
        Down(Keys.LControlKey);
        Assert.True(Down(Keys.F5));
        Assert.Equal(new[] { "first registered" }, events);
        Assert.True(Up(Keys.F5));
        Up(Keys.LControlKey);

        var second = Key("second", ModifierKey.LCtrl, Keys.F5);
        controller.RegisterKey(second);
        controller.UnRegisterKey(second);
        Assert.Equal(new[] { "first registered", "first ran", "first unregistered", "second registered", "second unregistered" }, events);
    }

    [Fact]
    public void RightWinHotkeyHasItsOwnSlot()
    {
        var hotKey = Key("rwin", ModifierKey.RWin, Keys.A);
        controller.RegisterKey(hotKey);
        Press(Keys.B);
        Press(Keys.RWin, Keys.A);
        controller.UnRegisterKey(hotKey);
        Assert.Equal(new[] { "rwin registered", "rwin ran", "rwin unregistered" }, events);
    }
}

public class HotKeyCaptureTests
{
    [Fact]
    public void ReportsTheCombinationOnceAndSwallowsTheKeys()
    {
        var capture = new HotKeyCapture();
        var reports = new List<Tuple<ModifierKey, int, int>>();
        capture.Complete += (modifiers, keyCode, scanCode) => reports.Add(Tuple.Create(modifiers, keyCode, scanCode));
        capture.Start();
        Assert.True(Global.GlobalKeyCapture);
        Assert.True(Down(Keys.LControlKey));
        Assert.True(Down(Keys.A, 30));
        Assert.True(Up(Keys.A, 30));
        Assert.False(Global.GlobalKeyCapture);
        Assert.False(Up(Keys.LControlKey));
        Press(Keys.B);
        capture.Stop();
        Assert.False(Global.GlobalKeyCapture);
        Assert.Equal(new[] { Tuple.Create(ModifierKey.LCtrl, (int)Keys.A, 30) }, reports);
    }
}

public class HotKeyListenerKeyboardTests
{
    [Fact]
    public void KeyCombinationReachesTheHandler()
    {
        var listener = new HotKeyListener();
        var reports = new List<string>();
        listener.AddCombinationPressed((modifier, keyCode, oemKeyCode) => reports.Add(modifier + " " + (Keys)keyCode + " " + oemKeyCode));
        listener.Start();
        Down(Keys.LShiftKey);
        Down(Keys.F6, 64);
        Up(Keys.F6, 64);
        Up(Keys.LShiftKey);
        listener.Stop();
        Assert.Equal(new[] { "LShift F6 64" }, reports);
    }
}
