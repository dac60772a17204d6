// Stand-in for the game's audio library (FMOD Studio): event instances that remember their state and play nothing.
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    public class EventInstance
    {
        public readonly string Path;
        private PLAYBACK_STATE state = PLAYBACK_STATE.PLAYING;
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        private float volume = 1f;

        public EventInstance(string path) { Path = path; }

        public FMOD.RESULT start() { state = PLAYBACK_STATE.PLAYING; return FMOD.RESULT.OK; }
        public FMOD.RESULT stop(STOP_MODE mode) { state = PLAYBACK_STATE.STOPPED; return FMOD.RESULT.OK; }
        public FMOD.RESULT release() => FMOD.RESULT.OK;
        public FMOD.RESULT getPlaybackState(out PLAYBACK_STATE state) { state = this.state; return FMOD.RESULT.OK; }
        public FMOD.RESULT setParameterValue(string name, float value) { parameters[name] = value; return FMOD.RESULT.OK; }
        public FMOD.RESULT getParameterValue(string name, out float value, out float finalValue)
        {
            value = finalValue = parameters.TryGetValue(name, out float v) ? v : 0f;
            return FMOD.RESULT.OK;
        }
        public FMOD.RESULT setVolume(float volume) { this.volume = volume; return FMOD.RESULT.OK; }
        public FMOD.RESULT getVolume(out float volume, out float finalVolume) { volume = finalVolume = this.volume; return FMOD.RESULT.OK; }
        public FMOD.RESULT setPaused(bool paused) => FMOD.RESULT.OK;
        /// <summary>
        /// A stopped instance counts as invalid here, while in FMOD a handle stays valid after stop
        /// until release frees it.
        /// </summary>
        public bool isValid() => state != PLAYBACK_STATE.STOPPED;
    }
}
