// Stand-in for the game's Audio: plays nothing, prints each event played and each music change
// ([audio] <event path>), and remembers the current music and ambience.
using Microsoft.Xna.Framework;
using FMOD.Studio;
using Celeste.Mod.Host;

namespace Celeste
{
    public static class Audio
    {
        private static EventInstance music, ambience;
        public static bool PauseMusic;

        public static string CurrentMusic => music?.Path ?? "";
        public static EventInstance CurrentMusicEventInstance => music;

        public static EventInstance Play(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            HostLog.Print("audio", path);
            return new EventInstance(path);
        }

        public static EventInstance Play(string path, Vector2 position) => Play(path);

        public static EventInstance Play(string path, string param, float value)
        {
            EventInstance instance = Play(path);
            SetParameter(instance, param, value);
            return instance;
        }

        public static void SetParameter(EventInstance instance, string param, float value) => instance?.setParameterValue(param, value);

        public static void Stop(EventInstance instance, bool allowFadeOut = true) =>
            instance?.stop(allowFadeOut ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);

        /// <summary>Changes the music; null or empty stops it. Returns whether it changed.</summary>
        public static bool SetMusic(string path, bool startPlaying = true, bool allowFadeOut = true)
        {
            if ((path ?? "") == CurrentMusic) return false;
            Stop(music, allowFadeOut);
            music = string.IsNullOrEmpty(path) ? null : Play(path);
            if (music == null) HostLog.Print("audio", "music stopped");
            return true;
        }

        public static bool SetAmbience(string path, bool startPlaying = true)
        {
            if ((path ?? "") == (ambience?.Path ?? "")) return false;
            Stop(ambience);
            ambience = string.IsNullOrEmpty(path) ? null : Play(path);
            return true;
        }
    }

    /// <summary>The game's sound event paths that the mod names.</summary>
    public static class SFX
    {
        public const string char_bad_maddy_split = "event:/char/badeline/maddy_split";
        public const string char_bad_boss_laser_fire = "event:/char/badeline/boss_laser_fire";
    }
}
