// Stand-in for the mod loader's static API: the loaded modules, the dependency check and the level events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod
{
    public static class Everest
    {
        public static readonly List<EverestModule> Modules = new List<EverestModule>();

        public static class Loader
        {
            /// <summary>Mods present beside the host, name and version: the stand-ins of other mods.</summary>
            public static readonly Dictionary<string, Version> Present = new Dictionary<string, Version>();

            public static bool DependencyLoaded(EverestModuleMetadata dep) =>
                dep?.Name != null && Present.TryGetValue(dep.Name, out Version v) && v >= dep.Version;
        }

        public static class Events
        {
            public static class Level
            {
                public delegate Backdrop LoadBackdropHandler(MapData map, BinaryPacker.Element child, BinaryPacker.Element above);
                public static event LoadBackdropHandler OnLoadBackdrop;

                /// <summary>Asks each handler in turn; the first backdrop returned is used.</summary>
                public static Backdrop LoadBackdrop(MapData map, BinaryPacker.Element child, BinaryPacker.Element above)
                {
                    if (OnLoadBackdrop == null) return null;
                    foreach (LoadBackdropHandler handler in OnLoadBackdrop.GetInvocationList())
                    {
                        Backdrop backdrop = handler(map, child, above);
                        if (backdrop != null) return backdrop;
                    }
                    return null;
                }

                public static int HandlerCount => OnLoadBackdrop?.GetInvocationList().Length ?? 0;
            }
        }
    }
}
