// Stand-in for the host game's FinalBossBeam: the boss's beam; the mod only finds and removes beams.
using Monocle;

namespace Celeste
{
    public class FinalBossBeam : Entity { }
}
