// Stand-in for namespaces of the mod loader that the mod imports and calls nothing in: each holds one
// empty class so that the imports resolve.
namespace Celeste.Mod.Helpers
{
    public static class HelpersNamespace { }
}

namespace Celeste.Mod.Meta
{
    public static class MetaNamespace { }
}

namespace Celeste.Mod.UI
{
    public static class UINamespace { }
}

namespace Celeste.Mod.Registry.DecalRegistryHandlers
{
    public static class DecalRegistryHandlersNamespace { }
}
