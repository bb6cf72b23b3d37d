// Stand-in for the Master Audio asset (namespace DarkTonic.MasterAudio): plain, not the vendor's code.
// Nothing is played: sounds and mutes are logged, and the mute state is kept.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>
    /// Mute state is held in static fields for the whole process; StopAllPlaylists changes nothing
    /// but the log, and pitch and delay only appear in the logged line.
    /// </summary>
    public static class MasterAudio
    {
        private static bool playlistsMuted;
        private static readonly HashSet<string> mutedBuses = new HashSet<string>();

        public static bool PlaylistsMuted
        {
            get { return playlistsMuted; }
        }

        public static bool IsBusMuted(string busName)
        {
            return mutedBuses.Contains(busName);
        }

        public static void PlaySoundAndForget(string soundName, float volume = 1f, float? pitch = null, float delay = 0f)
        {
            string line = "MasterAudio: play " + soundName + " volume=" + volume.ToString(CultureInfo.InvariantCulture);
            if (pitch.HasValue)
            {
                line += " pitch=" + pitch.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (delay != 0f)
            {
                line += " delay=" + delay.ToString(CultureInfo.InvariantCulture);
            }
            Debug.Log(line);
        }

        public static void UnmutePlaylist()
        {
            playlistsMuted = false;
            Debug.Log("MasterAudio: playlists unmuted");
        }

        public static void MuteAllPlaylists()
        {
            playlistsMuted = true;
            Debug.Log("MasterAudio: playlists muted");
        }

        // The second argument is accepted and not used here.
        public static void UnmuteBus(string busName, bool flag)
        {
            mutedBuses.Remove(busName);
            Debug.Log("MasterAudio: bus " + busName + " unmuted");
        }

        public static void MuteBus(string busName)
        {
            mutedBuses.Add(busName);
            Debug.Log("MasterAudio: bus " + busName + " muted");
        }

        public static void StopAllPlaylists()
        {
            Debug.Log("MasterAudio: playlists stopped");
        }
    }
}
