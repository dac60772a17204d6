using Celeste.Mod.BelveRel.Portaline;
using Celeste.Mod.HonlyHelper;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// The terminal's names for EntityTypeEnum members and the host or mod entities they stand
    /// for: "spawn", "remove" and "replace" go through here.
    /// </summary>
    static class ConversionController
    {
        private static Dictionary<string, EntityTypeEnum> dict_labels;
        /// <summary>
        /// Spawned strawberries and keys get ids from here, far above the ids of map entities.
        /// </summary>
        private static int next_id = 1000000;

        /// <summary>
        /// Builds the name table: a member's terminal name is its name in lower case
        /// (DashRefillTwo is "dashrefilltwo").
        /// </summary>
        public static void Initialize()
        {
            dict_labels = new Dictionary<string, EntityTypeEnum>();
            foreach (EntityTypeEnum type in Enum.GetValues(typeof(EntityTypeEnum)))
            {
                if (type != EntityTypeEnum.None)
                    dict_labels[GetEntityLabel(type)] = type;
            }
        }

        public static string GetEntityLabel(EntityTypeEnum type)
        {
            return type.ToString().ToLower();
        }

        /// <summary>
        /// None for an unknown name, and for "cat" while HonlyHelper (which has the cat) is not
        /// loaded. Case does not matter.
        /// </summary>
        public static EntityTypeEnum GetEntityType(string name)
        {
            if (dict_labels == null) Initialize();
            if (!dict_labels.TryGetValue(name.ToLower(), out EntityTypeEnum type)) return EntityTypeEnum.None;
            if (type == EntityTypeEnum.Cat && !BelveRelModule.HonlyLoaded) return EntityTypeEnum.None;
            return type;
        }

        /// <summary>
        /// "" when the name can be spawned, otherwise the message to print.
        /// </summary>
        public static string CheckErrors(string name)
        {
            if (GetEntityType(name) == EntityTypeEnum.None)
                return Dialog.Get("BELVEREL_UBUNTU_TERMINAL_ERROR_ENTITYDOESNTEXISTS").Replace("{args0}", name);
            return "";
        }

        /// <summary>
        /// Creates the entity at pos. The command's flags become its entity data, so "-w 32 -h 16"
        /// sizes a Kevin and "-left" turns a turret; sudo (the command's prefix) spawns the same
        /// entities.
        /// </summary>
        public static Entity CreateEntity(EntityTypeEnum type, Vector2 pos, Dictionary<string, object> flags, bool sudo)
        {
            EntityData data = new EntityData
            {
                Position = pos,
                Width = GetInt(flags, "w", 24),
                Height = GetInt(flags, "h", 24),
                Values = flags
            };
            string room = (Engine.Scene as Level)?.Session.Level ?? "";

            switch (type)
            {
                case EntityTypeEnum.Maddy: return new AdditionalPlayer(data, Vector2.Zero);
                case EntityTypeEnum.Baddy: return new BadelineDummy(pos);
                case EntityTypeEnum.DashRefill: flags["twoDashes"] = false; return new Refill(data, Vector2.Zero);
                case EntityTypeEnum.DashRefillTwo: flags["twoDashes"] = true; return new Refill(data, Vector2.Zero);
                case EntityTypeEnum.Strawberry: return new Strawberry(data, Vector2.Zero, new EntityID(room, next_id++));
                case EntityTypeEnum.Key: return new Key(pos, new EntityID(room, next_id++));
                case EntityTypeEnum.Seeker: return new Seeker(pos, new Vector2[] { pos });
                case EntityTypeEnum.BoosterBlue: return new Booster(pos, false);
                case EntityTypeEnum.BoosterRed: return new Booster(pos, true);
                case EntityTypeEnum.Kevin: return new CrushBlock(data, Vector2.Zero);
                case EntityTypeEnum.Bumper: return new Bumper(pos, null);
                case EntityTypeEnum.BadelineBoss: return new BadelineChaserBoss(pos, 0.5f);
                case EntityTypeEnum.BadelineChaser: return new BadelineChaserAngwy(pos, "Aim", 0.5f);
                case EntityTypeEnum.BadelineBoost: return new BadelineBoost(data, Vector2.Zero);
                case EntityTypeEnum.Jelly: return new Glider(data, Vector2.Zero);
                case EntityTypeEnum.Fish: return new Puffer(pos, true);
                case EntityTypeEnum.Lightbox: return new LightningBreakerBox(data, Vector2.Zero);
                case EntityTypeEnum.Lightwall: return new Lightning(pos, data.Width, data.Height, null, 0f);
                case EntityTypeEnum.Cube: return new Cube(pos, data.Attr("color", ""));
                case EntityTypeEnum.Turret: return new Turret(pos, data.Bool("left"));
                case EntityTypeEnum.PortalDoor: return new Door(pos, data.Bool("horizontal"), data.Bool("opened"), data.Height);
                case EntityTypeEnum.Cat: return CreateCat(pos);
            }
            return null;
        }

        /// <summary>
        /// Whether entity is one the terminal calls by this type's name.
        /// </summary>
        public static bool CheckEntityIsIt(EntityTypeEnum type, Entity entity)
        {
            switch (type)
            {
                case EntityTypeEnum.Maddy: return entity is AdditionalPlayer;
                case EntityTypeEnum.Baddy: return entity is BadelineDummy;
                case EntityTypeEnum.DashRefill: return entity is Refill && !GetHostBool(typeof(Refill), entity, "twoDashes");
                case EntityTypeEnum.DashRefillTwo: return entity is Refill && GetHostBool(typeof(Refill), entity, "twoDashes");
                case EntityTypeEnum.Strawberry: return entity is Strawberry;
                case EntityTypeEnum.Key: return entity is Key;
                case EntityTypeEnum.Seeker: return entity is Seeker;
                case EntityTypeEnum.BoosterBlue: return entity is Booster && !GetHostBool(typeof(Booster), entity, "red");
                case EntityTypeEnum.BoosterRed: return entity is Booster && GetHostBool(typeof(Booster), entity, "red");
                case EntityTypeEnum.Kevin: return entity is CrushBlock;
                case EntityTypeEnum.Bumper: return entity is Bumper;
                case EntityTypeEnum.BadelineBoss: return entity is BadelineChaserBoss;
                case EntityTypeEnum.BadelineChaser: return entity is BadelineChaserAngwy;
                case EntityTypeEnum.BadelineBoost: return entity is BadelineBoost;
                case EntityTypeEnum.Jelly: return entity is Glider;
                case EntityTypeEnum.Fish: return entity is Puffer;
                case EntityTypeEnum.Lightbox: return entity is LightningBreakerBox;
                case EntityTypeEnum.Lightwall: return entity is Lightning;
                case EntityTypeEnum.Cube: return entity is Cube;
                case EntityTypeEnum.Turret: return entity is Turret;
                case EntityTypeEnum.PortalDoor: return entity is Door;
                case EntityTypeEnum.Cat: return BelveRelModule.HonlyLoaded && IsCat(entity);
            }
            return false;
        }

        // The cat comes from HonlyHelper; these two are called only while it is loaded.
        private static Entity CreateCat(Vector2 pos) { return new PettableCat(pos, ""); }
        private static bool IsCat(Entity entity) { return entity is PettableCat; }

        private static int GetInt(Dictionary<string, object> flags, string key, int value)
        {
            return flags.TryGetValue(key, out object o) && o is int n ? n : value;
        }

        /// <summary>
        /// Reads a bool field the host keeps on its entity (the refill's two dashes, the booster's
        /// red); false when there is none.
        /// </summary>
        private static bool GetHostBool(Type type, Entity entity, string field)
        {
            object value = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(entity);
            return value is bool b && b;
        }
    }
}
