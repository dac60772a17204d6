// Stand-in for the host game's TotalStrawberriesDisplay: the HUD berry counter; it draws nothing here,
// and the mod only switches it on.
using Monocle;

namespace Celeste
{
    public class TotalStrawberriesDisplay : Entity
    {
        public TotalStrawberriesDisplay()
        {
            Tag = Tags.HUD | Tags.Global;
        }
    }
}
