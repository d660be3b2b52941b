/*
 * The library's example: captures one key combination, prints it, then runs it as a hotkey that
 * prints a line each time, while it pumps window messages as a Windows program does. Under the
 * user32 stand-in, GetMessage reads the keys from standard input ("down VK SCAN", "up VK SCAN").
 */
using System;
using System.Runtime.InteropServices;
using Core;
using ICommandExecuteor = Trainer.ICommandExecuteor;

internal static class Program
{
    [StructLayout(LayoutKind.Sequential)]
    private struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public int x;
        public int y;
    }

    [DllImport("user32.dll")]
    private static extern int GetMessage(out MSG msg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

    private class PrintCommand : ICommandExecuteor
    {
        private int runs;

        public void Execute()
        {
            Console.WriteLine("Hotkey ran ({0})", ++runs);
        }
    }

    private static void Main()
    {
        var manager = HotkeyManager.GetInstance();
        HotKey hotKey = null;
        var listener = new HotKeyListener();
        listener.AddCombinationPressed((modifier, keyCode, oemKeyCode) =>
        {
            hotKey = new HotKey(new PrintCommand()) { KeyCode = keyCode };
            hotKey.SetModifier(modifier);
            hotKey.SetOemCode(oemKeyCode);
        });

        Console.WriteLine("Press a key combination.");
        listener.Start();
        while (hotKey == null && GetMessage(out _, IntPtr.Zero, 0, 0) > 0)
        {
        }
        listener.Stop();
        if (hotKey == null)
            return;

        Console.WriteLine("Captured: {0}", hotKey);
        manager.RegisterHotkey(hotKey);
        hotKey.Enable = true;
        while (GetMessage(out _, IntPtr.Zero, 0, 0) > 0)
        {
        }
    }
}
