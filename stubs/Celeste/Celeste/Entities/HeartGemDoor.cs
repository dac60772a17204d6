// Stand-in for the host game's HeartGemDoor: the mod uses its shimmer and slice particles.
using Monocle;

namespace Celeste
{
    public class HeartGemDoor : Entity
    {
        public static ParticleType P_Shimmer = new ParticleType();
        public static ParticleType P_Slice = new ParticleType();
    }
}
