// Stand-in for the HonlyHelper mod: the pettable cat, and the namespaces this mod imports.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.HonlyHelper
{
    /// <summary>A cat that sits on the ground; talking to it pets it.</summary>
    public class PettableCat : Entity
    {
        public string Flag;
        public int Pets;

        public PettableCat(Vector2 position, string flag) : base(position)
        {
            Flag = flag;
            Collider = new Hitbox(16, 12, -8, -12);
            Add(new TalkComponent(new Rectangle(-16, -12, 32, 12), new Vector2(0, -16), player =>
            {
                Pets++;
                if (!string.IsNullOrEmpty(Flag)) SceneAs<Level>().Session.SetFlag(Flag);
            }));
        }
    }
}

namespace Celeste.Mod.HonlyHelper.Entities.SKN
{
    /// <summary>The mod's SKN entities namespace; this mod imports it and calls nothing in it.</summary>
    public static class SKNNamespace { }
}

namespace HonlyHelper
{
    /// <summary>The mod's root namespace; this mod imports it and calls nothing in it.</summary>
    public static class HonlyNamespace { }
}
