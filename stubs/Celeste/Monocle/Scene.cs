// Stand-in for the engine's Scene and its entity list: deferred adds and removes, update and render passes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Celeste.Mod.Host;

namespace Monocle
{
    public class Scene : IEnumerable<Entity>, IEnumerable
    {
        public bool Paused;
        public float TimeActive;
        public float RawTimeActive;
        public bool Focused = true;
        public EntityList Entities { get; private set; }
        public Tracker Tracker { get; private set; }
        public Entity HelperEntity { get; private set; }
        public event Action OnEndOfFrame;

        public Scene()
        {
            Tracker = new Tracker { Scene = this };
            Entities = new EntityList(this);
            HelperEntity = new Entity();
            Entities.Add(HelperEntity);
        }

        public virtual void Begin() { foreach (Entity e in Entities) e.SceneBegin(this); }
        public virtual void End() { foreach (Entity e in Entities.ToArray()) e.SceneEnd(this); }
        public virtual void BeforeUpdate()
        {
            if (!Paused) TimeActive += Engine.DeltaTime;
            RawTimeActive += Engine.RawDeltaTime;
            Entities.UpdateLists();
        }
        public virtual void Update() { if (!Paused) Entities.Update(); }
        public virtual void AfterUpdate()
        {
            // Clearing before the call means a handler added while these run waits for the next
            // frame. Monocle calls first and then clears, so such a handler would be dropped.
            Action end = OnEndOfFrame;
            OnEndOfFrame = null;
            end?.Invoke();
        }
        public virtual void BeforeRender() { }
        /// <summary>
        /// Draws the entities directly, whereas Monocle's scene renders through its renderer list.
        /// </summary>
        public virtual void Render() => Entities.Render();
        public virtual void AfterRender() { }
        public virtual void HandleGraphicsReset() { }
        public virtual void HandleGraphicsCreate() { }
        public virtual void GainFocus() { }
        public virtual void LoseFocus() { }

        public bool OnInterval(float interval) =>
            (int)((TimeActive - Engine.DeltaTime) / interval) < (int)(TimeActive / interval);
        public bool OnInterval(float interval, float offset) =>
            Math.Floor((TimeActive - offset - Engine.DeltaTime) / interval) < Math.Floor((TimeActive - offset) / interval);
        public bool OnRawInterval(float interval) =>
            (int)((RawTimeActive - Engine.RawDeltaTime) / interval) < (int)(RawTimeActive / interval);

        public void Add(Entity entity) => Entities.Add(entity);
        public void Remove(Entity entity) => Entities.Remove(entity);
        public void Add(IEnumerable<Entity> entities) { foreach (Entity e in entities) Entities.Add(e); }
        public void Remove(IEnumerable<Entity> entities) { foreach (Entity e in entities.ToList()) Entities.Remove(e); }
        public void Add(params Entity[] entities) { foreach (Entity e in entities) Entities.Add(e); }

        /// <summary>
        /// Builds a new list on each call, whereas Monocle returns its kept tag list.
        /// </summary>
        public List<Entity> this[BitTag tag] => Entities.Where(e => e.TagCheck(tag)).ToList();
        public List<Entity> GetEntitiesByTagMask(int mask) => Entities.Where(e => (e.Tag & mask) != 0).ToList();

        public IEnumerator<Entity> GetEnumerator() => Entities.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // collision queries against tracked entities
        private IEnumerable<T> Tracked<T>() where T : Entity => Tracker.GetEntitiesOf<T>().Where(e => e.Collidable && e.Collider != null);
        public bool CollideCheck<T>(Vector2 point) where T : Entity => Tracked<T>().Any(e => e.CollidePoint(point));
        public bool CollideCheck<T>(Vector2 from, Vector2 to) where T : Entity => Tracked<T>().Any(e => e.CollideLine(from, to));
        public bool CollideCheck<T>(Rectangle rect) where T : Entity => Tracked<T>().Any(e => e.CollideRect(rect));
        public bool CollideCheck(Rectangle rect, Entity entity) => entity.Collidable && entity.CollideRect(rect);
        public T CollideFirst<T>(Vector2 point) where T : Entity => Tracked<T>().FirstOrDefault(e => e.CollidePoint(point));
        public T CollideFirst<T>(Vector2 from, Vector2 to) where T : Entity => Tracked<T>().FirstOrDefault(e => e.CollideLine(from, to));
        public T CollideFirst<T>(Rectangle rect) where T : Entity => Tracked<T>().FirstOrDefault(e => e.CollideRect(rect));
        public List<T> CollideAll<T>(Vector2 point) where T : Entity => Tracked<T>().Where(e => e.CollidePoint(point)).ToList();
        public List<T> CollideAll<T>(Vector2 from, Vector2 to) where T : Entity => Tracked<T>().Where(e => e.CollideLine(from, to)).ToList();
        public List<T> CollideAll<T>(Rectangle rect) where T : Entity => Tracked<T>().Where(e => e.CollideRect(rect)).ToList();
        public void CollideInto<T>(Rectangle rect, List<T> hits) where T : Entity => hits.AddRange(CollideAll<T>(rect));
        public void CollideInto<T>(Vector2 point, List<T> hits) where T : Entity => hits.AddRange(CollideAll<T>(point));
    }

    public class EntityList : IEnumerable<Entity>, IEnumerable
    {
        public Scene Scene { get; private set; }
        private readonly List<Entity> entities = new List<Entity>();
        private readonly List<Entity> toAdd = new List<Entity>(), toRemove = new List<Entity>();
        private readonly HashSet<Entity> current = new HashSet<Entity>(), adding = new HashSet<Entity>();
        private bool unsorted;

        internal EntityList(Scene scene) { Scene = scene; }

        public int Count => entities.Count;
        public Entity this[int index] => entities[index];
        public IEnumerable<Entity> ToAdd => toAdd;

        internal void MarkUnsorted() => unsorted = true;

        public void Add(Entity entity)
        {
            if (entity == null || adding.Contains(entity) || current.Contains(entity) && !toRemove.Contains(entity)) return;
            adding.Add(entity);
            toAdd.Add(entity);
        }

        public void Remove(Entity entity)
        {
            if (entity == null) return;
            // A pending add is cancelled here, so the entity never gets Added. In Monocle,
            // removing an entity not yet in the list does nothing and the add still goes ahead.
            if (adding.Remove(entity)) { toAdd.Remove(entity); return; }
            if (current.Contains(entity) && !toRemove.Contains(entity)) toRemove.Add(entity);
        }

        public void Add(IEnumerable<Entity> list) { foreach (Entity e in list) Add(e); }
        public void Remove(IEnumerable<Entity> list) { foreach (Entity e in list.ToList()) Remove(e); }

        public void UpdateLists()
        {
            while (toAdd.Count > 0 || toRemove.Count > 0)
            {
                var added = new List<Entity>();
                foreach (Entity e in toAdd.ToArray())
                {
                    toAdd.Remove(e);
                    adding.Remove(e);
                    if (!current.Add(e)) continue;
                    entities.Add(e);
                    added.Add(e);
                    Scene.Tracker.EntityAdded(e);
                    e.Added(Scene);
                    // Unlike Monocle, this stub logs each entity it adds, except the helper, and
                    // each one it removes.
                    if (e != Scene.HelperEntity) HostLog.Print("added", e.GetType().Name + " " + HostLog.Pos(e.Position));
                }
                foreach (Entity e in toRemove.ToArray())
                {
                    toRemove.Remove(e);
                    if (!current.Remove(e)) continue;
                    entities.Remove(e);
                    e.Removed(Scene);
                    Scene.Tracker.EntityRemoved(e);
                    HostLog.Print("removed", e.GetType().Name + " " + HostLog.Pos(e.Position));
                }
                unsorted = true;
                foreach (Entity e in added) if (current.Contains(e)) e.Awake(Scene);
            }
            if (unsorted)
            {
                unsorted = false;
                // OrderByDescending is stable, so entities of equal Depth keep their order.
                // Monocle uses List.Sort, which does not promise that.
                var sorted = entities.OrderByDescending(e => e.Depth).ToList();
                entities.Clear();
                entities.AddRange(sorted);
            }
        }

        internal void Update()
        {
            foreach (Entity e in entities.ToArray())
                if (e.Active && current.Contains(e)) e.Update();
        }

        internal void Render()
        {
            foreach (Entity e in entities.ToArray()) if (e.Visible) e.Render();
        }

        public bool Contains(Entity entity) => current.Contains(entity) || adding.Contains(entity);
        public T FindFirst<T>() where T : Entity => entities.OfType<T>().FirstOrDefault();
        public List<T> FindAll<T>() where T : Entity => entities.OfType<T>().ToList();
        public Entity[] ToArray() => entities.ToArray();
        public IEnumerator<Entity> GetEnumerator() => entities.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
