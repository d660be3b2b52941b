/*
 * One flag per physical modifier key, left and right apart, so a held set fits in one byte.
 */
using System;

namespace Trainer
{
    [Flags]
    internal enum ModifierKey
    {
        None = 0,
        LCtrl = 1,
        RCtrl = 2,
        LShift = 4,
        RShift = 8,
        LAlt = 16,
        RAlt = 32,
        LWin = 64,
        RWin = 128
    }
}
