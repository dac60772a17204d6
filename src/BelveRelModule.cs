/*
 * Registers the mod's session, save-data and settings types with Everest, and starts and stops its
 * controllers and custom backdrops. Load initializes the conversion and figure controllers, loads
 * the portal, wall and mitaro controllers, hooks backdrop loading, and records which optional
 * helper mods are present in static flags. Unload removes the hook and unloads the mitaro, wall
 * and portal controllers, in the reverse of their load order.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BelveRel.Celestris;
using Celeste.Mod.BelveRel.Portaline;
using System;
using System.Runtime.CompilerServices;

namespace Celeste.Mod.BelveRel
{
    class BelveRelModule : EverestModule
    {
        public static BelveRelModule Instance;
        public BelveRelModule()
        {
            // Settings reads Instance._Settings, so the static Settings accessor works only after
            // this constructor has run.
            Instance = this;
        }

        public override Type SessionType => typeof(BelveRelSession);

        /// <summary>
        /// The "as" cast yields null when _Session is null or not a BelveRelSession, so callers
        /// must check before use.
        /// </summary>
        public BelveRelSession Session => _Session as BelveRelSession;

        public override Type SaveDataType => typeof(BelveRelSaveData);

        public BelveRelSaveData SaveData => _SaveData as BelveRelSaveData;

        public override Type SettingsType => typeof(BelveRelSettings);

        public static BelveRelSettings Settings => (BelveRelSettings)Instance._Settings;

        public override void Load()
        {
            ConversionController.Initialize();
            FigureController.Initialize();
            PortalController.Load();
            WallController.Load();
            MitaroController.Load();
            Everest.Events.Level.OnLoadBackdrop += OnLoadBackdrop;

            // Each flag is true when Everest reports a loaded mod matching that name and version
            // requirement.
            DoonvLoaded = Everest.Loader.DependencyLoaded(new EverestModuleMetadata { Name = "DoonvHelper", VersionString = "0.3.2.2" });
            HonlyLoaded = Everest.Loader.DependencyLoaded(new EverestModuleMetadata { Name = "HonlyHelper", VersionString = "1.7.4" });
            CollabUtilsLoaded = Everest.Loader.DependencyLoaded(new EverestModuleMetadata { Name = "CollabUtils2", VersionString = "1.10.6" });
            KelperLoaded = true;

            // Messages tagged "BelveRel" are written at Info and above.
            Logger.SetLogLevel("BelveRel", LogLevel.Info);
        }


        public override void Unload()
        {
            Everest.Events.Level.OnLoadBackdrop -= OnLoadBackdrop;
            MitaroController.Unload();
            WallController.Unload();
            PortalController.Unload();
        }

        /// <summary>
        /// Everest calls this for each backdrop element in a map; returning null means this handler
        /// does not supply that backdrop.
        /// </summary>
        private Backdrop OnLoadBackdrop(MapData map, BinaryPacker.Element child, BinaryPacker.Element super)
        {
            // Names are matched case-insensitively, so "belveRel/flamingrects" also selects this
            // backdrop.
            if (child.Name.Equals("BelveRel/FlamingRects", StringComparison.OrdinalIgnoreCase))
            {
                return new FlamingRectsEffect(map, child, super);
            }
            if (child.Name.Equals("BelveRel/WindRects", StringComparison.OrdinalIgnoreCase))
            {
                return new WindRects(map, child, super);
            }
            if (child.Name.Equals("BelveRel/CalmRects", StringComparison.OrdinalIgnoreCase))
            {
                return new CalmRects(map, child, super);
            }
            return null;
        }

        /// <summary>
        /// These static flags stay false until Load assigns them.
        /// </summary>
        internal static bool DoonvLoaded = false;
        internal static bool HonlyLoaded = false;
        internal static bool CollabUtilsLoaded = false;
        internal static bool KelperLoaded = false;
    }
}
