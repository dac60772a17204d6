// Stand-in for the loader's generated hook classes of the engine's EntityList and the game's Mountain:
// the mod imports them with `using static` and hooks nothing in them.
namespace On.Monocle
{
    public static class EntityList { }
}

namespace On.Celeste
{
    public static class Mountain { }
}
