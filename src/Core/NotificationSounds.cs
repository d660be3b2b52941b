/*
 * Reads the current user's sound file for each listed notification event from the registry,
 * preloads a SoundPlayer for each file that exists, and plays one by index while Enable is true.
 * An index counts only players that loaded, so if the first event has no file, index 0 plays the
 * second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using Microsoft.Win32;

namespace Core
{
    class NotificationSounds
    {

        
        private readonly string[] _soundNodeString;
        private readonly List<SoundPlayer> _soundPlayers;
        private bool _enable;

        public NotificationSounds()
        {
            _soundNodeString = new string[]
            {
            "Notification.Default",
            "SystemNotification",
            };
            _soundPlayers = new List<SoundPlayer>();
            _enable = true;
            foreach (var s in _soundNodeString)
            {
                // A null value name reads the key's default value. GetValue gives null when the
                // key is missing.
                var filePath = (string)Registry.GetValue(
                    @"HKEY_CURRENT_USER\AppEvents\Schemes\Apps\.Default\" + s + @"\.Current", null, null);

                if (filePath != null && File.Exists(filePath))
                {
                    var player = new SoundPlayer(filePath);
                    // The file loads in the background, so the constructor does not wait for it.
                    player.LoadAsync();
                    _soundPlayers.Add(player);
                }
            }
        }
        public bool Enable { get => _enable; set => _enable = value; }

        public void PlaySound(int soundId)
        {
            if (!Enable)
            {
                return;
            }
            // Ids out of range are ignored, as is every id when no file was found.
            if (soundId < 0 || soundId >= _soundPlayers.Count)
            {
                return;
            }

            // Play returns without waiting for the sound to finish.
            _soundPlayers[soundId]?.Play();
        }
    }
}
