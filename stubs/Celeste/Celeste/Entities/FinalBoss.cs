// Stand-in for the host game's FinalBoss (the boss Badeline): the mod uses its burst particles and
// removes bosses it finds.
using Monocle;

namespace Celeste
{
    public class FinalBoss : Entity
    {
        public static ParticleType P_Burst = new ParticleType();
    }
}
