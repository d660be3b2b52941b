using System;
using System.IO;
using System.Linq;
using System.Threading;
using Core;
using Microsoft.Win32;
using Xunit;

public class NotificationSoundsTests
{
    private static byte[] Wav(short[] samples)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write("RIFF".ToCharArray());
        writer.Write(36 + samples.Length * 2);
        writer.Write("WAVEfmt ".ToCharArray());
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(8000);
        writer.Write(16000);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data".ToCharArray());
        writer.Write(samples.Length * 2);
        foreach (var sample in samples) writer.Write(sample);
        return stream.ToArray();
    }

    [Fact]
    public void PlaysTheUsersSoundByIndex()
    {
        // The test project's run settings point HOME at a folder of the tests', not the user's.
        var home = Environment.GetEnvironmentVariable("HOME");
        Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "home"), home);
        var played = Path.Combine(home, "played.raw");
        var sound = Path.Combine(home, "ding.wav");
        var samples = Enumerable.Range(0, 16000).Select(i => (short)(i * 2)).ToArray();
        Directory.CreateDirectory(home);
        File.WriteAllBytes(sound, Wav(samples));
        File.WriteAllText(Path.Combine(home, ".asoundrc"),
            "pcm.!default { type file; slave.pcm \"null\"; file \"" + played + "\"; format \"raw\" }");
        try
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\AppEvents\Schemes\Apps\.Default\SystemNotification\.Current", "", sound);
            var sounds = new NotificationSounds();
            sounds.Enable = false;
            sounds.PlaySound(0);
            sounds.Enable = true;
            sounds.PlaySound(1);
            Thread.Sleep(500);
            Assert.False(File.Exists(played));

            // ALSA's file output writes the samples in blocks while they play.
            sounds.PlaySound(0);
            for (var i = 0; i < 50 && !(File.Exists(played) && new FileInfo(played).Length >= 2000); i++)
                Thread.Sleep(100);
            Assert.Equal(Wav(samples).Skip(44).Take(2000), File.ReadAllBytes(played).Take(2000));
        }
        finally
        {
            Directory.Delete(home, true);
        }
    }
}
