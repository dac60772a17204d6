// Namespaces that files of the mod import. Every name those files use resolves elsewhere (the
// mod's own types in Celeste.Mod.BelveRel and its sub-namespaces, or the host), so these only
// have to exist.

namespace Celeste.Mod.BelveRel.Import { }
namespace Celeste.Mod.BelveRel.Aux { }
namespace Celeste.Mod.BelveRel.Backdrops { }
namespace Celeste.Mod.BelveRel.Controllers { }
namespace Celeste.Mod.BelveRel.Controllers.Assists { }
namespace Celeste.Mod.BelveRel.Entities { }

namespace Celeste.Mod.BelveRel.Utils
{
    /// <summary>
    /// Named by `using static Celeste.Mod.BelveRel.Utils.Methods` (Celestris/TetrisFigure.cs),
    /// which calls PlayerCanMove unqualified. The helpers themselves are
    /// Celeste.Mod.BelveRel.Methods; `Methods.X` in the importing files reaches that one first
    /// through their enclosing namespace.
    /// </summary>
    static class Methods
    {
        public static bool PlayerCanMove(Player player) => global::Celeste.Mod.BelveRel.Methods.PlayerCanMove(player);
    }
}
