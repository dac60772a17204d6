// Stand-in for the host game's FinalBossShot: the boss's shot; the mod uses its trail particles and
// removes shots.
using Monocle;

namespace Celeste
{
    public class FinalBossShot : Entity
    {
        public static ParticleType P_Trail = new ParticleType();
    }
}
