using System.Collections.Concurrent;
using System.Threading;
using Core;
using Trainer;
using Xunit;
using static Device;
using CoreHotKey = Core.HotKey;

public class GamepadPollerTests
{
    private static string Next(BlockingCollection<string> events) => events.TryTake(out var e, 2000) ? e : "nothing";

    private static void Set(Xbutton buttons, byte leftTrigger = 0) => StubSetGamepad((ushort)buttons, leftTrigger, 0);

    [Fact]
    public void PressedForEachButtonAndTappedWithAllOnceReleased()
    {
        InNewDomain(() =>
        {
            var poller = GamepadPoller.Instance();
            var events = new BlockingCollection<string>();
            poller.Pressed += button => events.Add("Pressed " + button);
            poller.Tapped += buttons => events.Add("Tapped " + buttons);
            poller.Start();
            Assert.True(poller.IsPolling());

            Set(Xbutton.A);
            Assert.Equal("Pressed A", Next(events));
            Set(0);
            Assert.Equal("Tapped A", Next(events));

            Set(Xbutton.LB);
            Assert.Equal("Pressed LB", Next(events));
            Set(Xbutton.LB | Xbutton.A);
            Assert.Equal("Pressed A", Next(events));
            Set(0);
            Assert.Equal("Tapped LB, A", Next(events));

            Set(0, 31);
            Assert.Equal("Pressed LT", Next(events));
            Set(0, 30);
            Assert.Equal("Tapped LT", Next(events));

            poller.Stop();
            Assert.False(poller.IsPolling());
            Set(Xbutton.B);
            Thread.Sleep(100);
            Set(0);
            Thread.Sleep(100);
            Assert.Empty(events);
        });
    }
}

public class HotKeyListenerGamepadTests
{
    [Fact]
    public void HeldButtonsReachTheHandlerOnRelease()
    {
        InNewDomain(() =>
        {
            var poller = GamepadPoller.Instance();
            var listener = new HotKeyListener();
            var reports = new BlockingCollection<Xbutton>();
            listener.AddXButtonPressed(reports.Add);
            listener.Start();
            Assert.True(poller.IsPolling());
            StubSetGamepad((ushort)(Xbutton.LB | Xbutton.A), 0, 0);
            Thread.Sleep(100);
            StubSetGamepad(0, 0, 0);
            Assert.True(reports.TryTake(out var buttons, 2000));
            Assert.Equal(Xbutton.LB | Xbutton.A, buttons);
            listener.Stop();
            Assert.False(poller.IsPolling());
        });
    }

    [Fact]
    public void StopLeavesAPollerItDidNotStart()
    {
        var poller = GamepadPoller.Instance();
        var listener = new HotKeyListener();
        poller.Start();
        listener.Start();
        listener.Stop();
        Assert.True(poller.IsPolling());
        poller.Stop();
    }
}

public class HotkeyManagerGamepadTests
{
    // No gamepad events here: the manager's Dispatcher callbacks can't run on Mono.
    private static CoreHotKey Pad(Xbutton buttons)
    {
        var hotKey = new CoreHotKey(null) { KeyCode = (int)buttons };
        hotKey.SetHotKeyType(HotKeyType.XboxControler);
        return hotKey;
    }

    [Fact]
    public void EnabledHotkeysKeepThePollerRunning()
    {
        var manager = HotkeyManager.GetInstance();
        var poller = GamepadPoller.Instance();
        var single = Pad(Xbutton.A);
        var combination = Pad(Xbutton.LB | Xbutton.A);
        manager.RegisterHotkey(single);
        manager.RegisterHotkey(combination);

        single.Enable = true;
        Assert.True(poller.IsPolling());
        combination.Enable = true;
        single.Enable = false;
        Assert.True(poller.IsPolling());
        combination.Enable = false;
        Assert.False(poller.IsPolling());

        manager.UnregisterHotkey(single);
        manager.UnregisterHotkey(combination);
    }

    [Fact]
    public void SecondHotkeyOnTheSameButtonsReleasesTheFirst()
    {
        var manager = HotkeyManager.GetInstance();
        var released = "";
        var first = Pad(Xbutton.LB | Xbutton.RB);
        first.AddReleasedHandler(() => released += "first ");
        var second = Pad(Xbutton.LB | Xbutton.RB);
        second.AddReleasedHandler(() => released += "second");
        manager.RegisterHotkey(first);
        manager.RegisterHotkey(second);
        manager.UnregisterHotkey(second);
        Assert.Equal("first second", released);
    }
}
