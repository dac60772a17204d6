// Stand-in for the engine's Tracker: entities and components of [Tracked] / [TrackedAs] types, kept by type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Monocle
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class Tracked : Attribute
    {
        public bool Inherited;
        public Tracked(bool inherited = false) { Inherited = inherited; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackedAs : Attribute
    {
        public Type TrackedAsType;
        public bool Inherited;
        public TrackedAs(Type trackedAsType, bool inherited = false) { TrackedAsType = trackedAsType; Inherited = inherited; }
    }

    public class Tracker
    {
        /// <summary>For each type, the tracked types an instance of it is listed under.</summary>
        public static readonly Dictionary<Type, List<Type>> TrackedEntityTypes = new Dictionary<Type, List<Type>>();
        public static readonly Dictionary<Type, List<Type>> TrackedComponentTypes = new Dictionary<Type, List<Type>>();
        private static readonly HashSet<Type> registered = new HashSet<Type>();

        public Dictionary<Type, List<Entity>> Entities { get; } = new Dictionary<Type, List<Entity>>();
        public Dictionary<Type, List<Component>> Components { get; } = new Dictionary<Type, List<Component>>();

        /// <summary>Registers the [Tracked] / [TrackedAs] types of an assembly, as the loader does.</summary>
        public static void Register(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type type in types) Register(type, types);
        }

        private static void Register(Type type, Type[] all)
        {
            if (!registered.Add(type)) return;
            bool isEntity = typeof(Entity).IsAssignableFrom(type), isComponent = typeof(Component).IsAssignableFrom(type);
            if (!isEntity && !isComponent) return;
            var map = isEntity ? TrackedEntityTypes : TrackedComponentTypes;
            void Put(Type t, Type under)
            {
                if (!map.TryGetValue(t, out var list)) map[t] = list = new List<Type>();
                if (!list.Contains(under)) list.Add(under);
            }
            var tracked = type.GetCustomAttribute<Tracked>(false);
            if (tracked != null)
            {
                Put(type, type);
                if (tracked.Inherited)
                    foreach (Type sub in all.Concat(AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)).Distinct())
                        if (sub != type && type.IsAssignableFrom(sub)) Put(sub, type);
            }
            foreach (var trackedAs in type.GetCustomAttributes<TrackedAs>(false))
            {
                Put(type, trackedAs.TrackedAsType);
                if (trackedAs.Inherited)
                    foreach (Type sub in all) if (sub != type && type.IsAssignableFrom(sub)) Put(sub, trackedAs.TrackedAsType);
            }
        }

        private static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } catch { return Enumerable.Empty<Type>(); }
        }

        private static IEnumerable<Type> Under(Dictionary<Type, List<Type>> map, Type type) =>
            map.TryGetValue(type, out var list) ? list : Enumerable.Empty<Type>();

        public static bool IsEntityTracked(Type type) => TrackedEntityTypes.Values.Any(l => l.Contains(type));

        internal void EntityAdded(Entity entity)
        {
            foreach (Type t in Under(TrackedEntityTypes, entity.GetType()))
            {
                if (!Entities.TryGetValue(t, out var list)) Entities[t] = list = new List<Entity>();
                list.Add(entity);
            }
        }

        internal void EntityRemoved(Entity entity)
        {
            foreach (Type t in Under(TrackedEntityTypes, entity.GetType()))
                if (Entities.TryGetValue(t, out var list)) list.Remove(entity);
        }

        internal void ComponentAdded(Component component)
        {
            foreach (Type t in Under(TrackedComponentTypes, component.GetType()))
            {
                if (!Components.TryGetValue(t, out var list)) Components[t] = list = new List<Component>();
                if (!list.Contains(component)) list.Add(component);
            }
        }

        internal void ComponentRemoved(Component component)
        {
            foreach (Type t in Under(TrackedComponentTypes, component.GetType()))
                if (Components.TryGetValue(t, out var list)) list.Remove(component);
        }

        /// <summary>Tracked entities of T; for a type nobody tracks, the scene's entities of that type.</summary>
        internal IEnumerable<T> GetEntitiesOf<T>() where T : Entity =>
            Entities.TryGetValue(typeof(T), out var list) ? list.Cast<T>().ToList() : Scene?.Entities.OfType<T>() ?? Enumerable.Empty<T>();
        internal Scene Scene;

        /// <summary>
        /// For a type that is not tracked, Monocle's tracker throws, while this stub falls back to
        /// the scene's entities of that type.
        /// </summary>
        public T GetEntity<T>() where T : Entity => GetEntitiesOf<T>().FirstOrDefault();
        /// <summary>
        /// Gives a new list on each call, so later adds and removes don't show in it and editing it
        /// doesn't change the tracker. Monocle returns the tracker's own list.
        /// </summary>
        public List<Entity> GetEntities<T>() where T : Entity => GetEntitiesOf<T>().Cast<Entity>().ToList();
        public List<Entity> GetEntitiesCopy<T>() where T : Entity => GetEntities<T>();
        public IEnumerable<T> GetEntitiesTrackIfNeeded<T>() where T : Entity => GetEntitiesOf<T>();
        public int CountEntities<T>() where T : Entity => GetEntitiesOf<T>().Count();

        internal IEnumerable<T> GetComponentsOf<T>() where T : Component =>
            Components.TryGetValue(typeof(T), out var list) ? list.Cast<T>().ToList()
            : Scene?.Entities.SelectMany(e => e.Components.GetAll<T>()) ?? Enumerable.Empty<T>();
        /// <summary>
        /// Components work the same way: no throw for untracked types, and GetComponents gives a
        /// new list rather than the tracker's own.
        /// </summary>
        public T GetComponent<T>() where T : Component => GetComponentsOf<T>().FirstOrDefault();
        public List<Component> GetComponents<T>() where T : Component => GetComponentsOf<T>().Cast<Component>().ToList();
        public List<Component> GetComponentsCopy<T>() where T : Component => GetComponents<T>();
        public int CountComponents<T>() where T : Component => GetComponentsOf<T>().Count();
    }
}
