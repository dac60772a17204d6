// Stand-in for the game's entity tags.
using Monocle;

namespace Celeste
{
    /// <summary>
    /// Here these tags are made on first use, while the game builds them in its Tags.Initialize at
    /// startup.
    /// </summary>
    public static class Tags
    {
        public static readonly BitTag PauseUpdate = new BitTag("pauseUpdate");
        public static readonly BitTag FrozenUpdate = new BitTag("frozenUpdate");
        public static readonly BitTag TransitionUpdate = new BitTag("transitionUpdate");
        public static readonly BitTag HUD = new BitTag("hud");
        public static readonly BitTag Persistent = new BitTag("persistent");
        public static readonly BitTag Global = new BitTag("global");
    }
}
