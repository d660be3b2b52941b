using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Core;
using Trainer;
using Xunit;

// The hook, the managers and the stand-ins' key and gamepad state are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-ins' device functions: a keyboard and one gamepad.
/// </summary>
internal static class Device
{
    [DllImport("user32.dll")]
    private static extern int StubKeyEvent(uint vk, uint scan, int up);

    [DllImport("xinput1_4.dll")]
    public static extern void StubSetGamepad(ushort buttons, byte leftTrigger, byte rightTrigger);

    /// <summary>Presses a key; true when a hook swallowed it.</summary>
    public static bool Down(Keys key, uint scan = 0) => StubKeyEvent((uint)key, scan, 0) != 0;

    /// <summary>Releases a key; true when a hook swallowed it.</summary>
    public static bool Up(Keys key, uint scan = 0) => StubKeyEvent((uint)key, scan, 1) != 0;

    public static void Press(params Keys[] keys)
    {
        foreach (var key in keys) Down(key);
        for (var i = keys.Length - 1; i >= 0; i--) Up(keys[i]);
    }

    /// <summary>
    /// Runs gamepad events where no HotkeyManager exists: on Mono its Dispatcher callbacks can't
    /// be compiled (see DESIGN.md).
    /// </summary>
    public static void InNewDomain(CrossAppDomainDelegate body)
    {
        var domain = AppDomain.CreateDomain("gamepad", null, AppDomain.CurrentDomain.SetupInformation);
        try { domain.DoCallBack(new DomainCall { Body = body }.Run); }
        finally { AppDomain.Unload(domain); }
    }

    [Serializable]
    private class DomainCall
    {
        public CrossAppDomainDelegate Body;

        // xunit's exceptions don't cross domains, and nothing of the domain may outlive it.
        public void Run()
        {
            try { Body(); }
            catch (Exception e) { throw new Exception(e.ToString()); }
            finally
            {
                GamepadPoller.Instance().Stop();
                KeyboardHook.Uninstall();
            }
        }
    }
}

internal class Command : ICommandExecuteor
{
    private readonly Action action;
    public Command(Action action) { this.action = action; }
    public void Execute() => action();
}

/// <summary>Every key message the hook hands on, as "down A" or "up A", with " injected".</summary>
internal sealed class KeyRecorder : IDisposable
{
    public readonly List<string> Events = new List<string>();

    public KeyRecorder()
    {
        KeyboardHook.SubscribeKeyDown(OnKeyDown);
        KeyboardHook.SubscribeKeyUp(OnKeyUp);
    }

    private void OnKeyDown(object sender, KeyHookEventArgs e) => Record("down", e);
    private void OnKeyUp(object sender, KeyHookEventArgs e) => Record("up", e);
    private void Record(string what, KeyHookEventArgs e) => Events.Add(what + " " + e.KeyCode + (e.IsInjected() ? " injected" : ""));

    public void Dispose()
    {
        KeyboardHook.UnsubscribeKeyDown(OnKeyDown);
        KeyboardHook.UnsubscribeKeyUp(OnKeyUp);
    }
}
