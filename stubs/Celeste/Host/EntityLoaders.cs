// Stand-in for the mod loader's entity registry: map entity names to the mod's [CustomEntity] classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.Host
{
    public static class EntityLoaders
    {
        public delegate Entity Loader(Level level, LevelData levelData, Vector2 offset, EntityData entityData);
        public static readonly Dictionary<string, Loader> Loaders = new Dictionary<string, Loader>();

        /// <summary>Registers every [CustomEntity] class of an assembly under each of its names.</summary>
        public static void Register(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                var attr = type.GetCustomAttribute<CustomEntityAttribute>();
                if (attr == null) continue;
                foreach (string id in attr.IDs)
                {
                    string[] parts = id.Split('=');
                    string name = parts[0].Trim();
                    Loader loader = parts.Length > 1 ? Generator(type, parts[1].Trim()) : Constructor(type);
                    if (loader != null) Loaders[name] = loader;
                }
            }
        }

        private static Loader Generator(Type type, string methodName)
        {
            MethodInfo m = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(Level), typeof(LevelData), typeof(Vector2), typeof(EntityData) }, null);
            return m == null ? null : (level, ld, offset, data) => (Entity)m.Invoke(null, new object[] { level, ld, offset, data });
        }

        private static Loader Constructor(Type type)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            ConstructorInfo c;
            if ((c = type.GetConstructor(all, null, new[] { typeof(EntityData), typeof(Vector2), typeof(EntityID) }, null)) != null)
                return (level, ld, offset, data) => (Entity)c.Invoke(new object[] { data, offset, new EntityID(ld.Name, data.ID) });
            if ((c = type.GetConstructor(all, null, new[] { typeof(EntityData), typeof(Vector2) }, null)) != null)
                return (level, ld, offset, data) => (Entity)c.Invoke(new object[] { data, offset });
            if ((c = type.GetConstructor(all, null, Type.EmptyTypes, null)) != null)
                return (level, ld, offset, data) => (Entity)c.Invoke(null);
            return null;
        }

        /// <summary>Creates and adds the entity of one map entry; unknown names are reported and skipped.</summary>
        public static void Load(Level level, LevelData levelData, EntityData data)
        {
            if (level.Session.DoNotLoad.Contains(new EntityID(levelData.Name, data.ID))) return;
            if (!Loaders.TryGetValue(data.Name, out Loader loader))
            {
                HostLog.Print("log", "Warn host: no entity named " + data.Name);
                return;
            }
            Entity entity;
            try { entity = loader(level, levelData, new Vector2(levelData.Bounds.Left, levelData.Bounds.Top), data); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            if (entity == null) return;
            entity.SourceId = new EntityID(levelData.Name, data.ID);
            entity.SourceData = data;
            level.Add(entity);
        }
    }
}
