using System.Collections.Generic;
using System.Linq;
using Core;
using Trainer;
using Xunit;
using CoreHotKey = Core.HotKey;
using TrainerHotKey = Trainer.HotKey;

public class CoreHotKeyTests
{
    private static CoreHotKey Key(ModifierKey modifier, int keyCode, int oemCode = 0, HotKeyType type = HotKeyType.OrdinaryKey, ICommandExecuteor action = null)
    {
        var hotKey = new CoreHotKey(action) { KeyCode = keyCode };
        hotKey.SetModifier(modifier);
        hotKey.SetOemCode(oemCode);
        hotKey.SetHotKeyType(type);
        return hotKey;
    }

    [Fact]
    public void TextNamesModifiersKeyOemCodeAndButtons()
    {
        Assert.Equal("LCtrl+LShift+A", Key(ModifierKey.LShift | ModifierKey.LCtrl, (int)Keys.A).ToString());
        Assert.Equal("LWin+OemKey:[86]", Key(ModifierKey.LWin, 255, 86).ToString());
        Assert.Equal("手柄:LB+A", Key(ModifierKey.None, (int)(Xbutton.A | Xbutton.LB), type: HotKeyType.XboxControler).ToString());
        Assert.Equal("未设置", Key(ModifierKey.None, 0).ToString());
    }

    [Fact]
    public void EqualityIgnoresTheActionButNotTheType()
    {
        var plain = Key(ModifierKey.LCtrl, (int)Keys.F1, 59);
        var withAction = Key(ModifierKey.LCtrl, (int)Keys.F1, 59, action: new Command(() => { }));
        Assert.Equal(plain, withAction);
        Assert.Equal(plain.GetHashCode(), withAction.GetHashCode());
        Assert.NotEqual(plain, Key(ModifierKey.LCtrl, (int)Keys.F1, 59, HotKeyType.XboxControler));
        Assert.NotEqual(plain, Key(ModifierKey.LCtrl, (int)Keys.F1, 60));
    }

    [Fact]
    public void EnableReportsOnlyRealChanges()
    {
        var hotKey = Key(ModifierKey.None, (int)Keys.F1);
        var changes = new List<bool>();
        hotKey.AddEnabledChangedHandler(changes.Add);
        hotKey.Enable = true;
        hotKey.Enable = true;
        hotKey.Enable = false;
        Assert.Equal(new[] { true, false }, changes);
    }
}

public class TrainerHotKeyTests
{
    [Fact]
    public void TextNamesModifiersAndKeyOrOemCode()
    {
        Assert.Equal("LCtrl+LShift+A", new TrainerHotKey(null) { ModifierKeys = ModifierKey.LCtrl | ModifierKey.LShift, KeyCode = (int)Keys.A }.ToString());
        Assert.Equal("RWin+OemKey:[86]", new TrainerHotKey(null) { ModifierKeys = ModifierKey.RWin, KeyCode = 255, ScanCode = 86 }.ToString());
        Assert.Equal("未设置", new TrainerHotKey(null).ToString());
    }

    [Fact]
    public void EqualityIgnoresTheCommand()
    {
        var plain = new TrainerHotKey(null) { ModifierKeys = ModifierKey.LAlt, KeyCode = (int)Keys.F2, ScanCode = 60 };
        var withCommand = new TrainerHotKey(new Command(() => { })) { ModifierKeys = ModifierKey.LAlt, KeyCode = (int)Keys.F2, ScanCode = 60 };
        Assert.Equal(plain, withCommand);
        Assert.Equal(plain.GetHashCode(), withCommand.GetHashCode());
        Assert.NotEqual(plain, new TrainerHotKey(null) { ModifierKeys = ModifierKey.RAlt, KeyCode = (int)Keys.F2, ScanCode = 60 });
    }
}

public class ModifierKeyMapTests
{
    [Fact]
    public void TableMapsEveryKeyCodeToItsFlag()
    {
        var table = ModifierKeyMap.GetModifierTable();
        Assert.Equal(256, table.Count);
        Assert.Equal(ModifierKey.LCtrl, table[(int)Keys.LControlKey]);
        Assert.Equal(ModifierKey.RWin, table[(int)Keys.RWin]);
        Assert.Equal(ModifierKey.None, table[(int)Keys.A]);
    }

    [Fact]
    public void KeysForAFlagSetAndForItsComplement()
    {
        var flags = ModifierKey.LCtrl | ModifierKey.RWin;
        Assert.Equal(new[] { Keys.LControlKey, Keys.RWin }, ModifierKeyMap.GetKeysForModifier(flags).ToArray());
        Assert.Equal(new[] { Keys.RControlKey, Keys.LShiftKey, Keys.RShiftKey, Keys.LMenu, Keys.RMenu, Keys.LWin },
            ModifierKeyMap.GetKeysExcludingModifier(flags).ToArray());
    }
}
