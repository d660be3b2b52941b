/*
 * Gamepad buttons as XInput's button bits. LT and RT take the two bits XInput leaves free and are
 * set by the poller when a trigger passes the threshold.
 */
using System;

namespace Trainer
{
    [Flags]
    internal enum Xbutton
    {
        Up = 0x1,
        Down = 0x2,
        Left = 0x4,
        Right = 0x8,
        Start = 0x10,
        Back = 0x20,
        LS = 0x40,
        RS = 0x80,
        LB = 0x100,
        RB = 0x200,
        LT = 0x400,
        RT = 0x800,
        A = 0x1000,
        B = 0x2000,
        X = 0x4000,
        Y = 0x8000
    }
}
