// Stand-in for the engine's Entity: position, collider, components, tags, collision queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class Entity : IEnumerable<Component>, IEnumerable
    {
        public bool Active = true;
        public bool Visible = true;
        public bool Collidable = true;
        public Vector2 Position;
        public Scene Scene { get; private set; }
        public ComponentList Components { get; private set; }
        /// <summary>
        /// A plain field here, so AddTag and RemoveTag change nothing else, unlike Monocle, whose
        /// Tag setter also moves the entity between the scene's tag lists while it is in a scene.
        /// </summary>
        public int Tag;
        /// <summary>The map entry the entity was loaded from, set by the loader.</summary>
        public Celeste.EntityID SourceId;
        public Celeste.EntityData SourceData;
        private int depth;
        private Collider collider;
        internal bool addedToScene;

        public Entity(Vector2 position)
        {
            Position = position;
            Components = new ComponentList(this);
        }

        public Entity() : this(Vector2.Zero) { }

        public int Depth
        {
            get => depth;
            // This stub only marks the entity list unsorted; Monocle also has the scene recompute
            // the entity's actual depth when the value changes.
            set { depth = value; Scene?.Entities.MarkUnsorted(); }
        }

        public Collider Collider
        {
            get => collider;
            set
            {
                // Unlike Monocle, which throws when the new collider already belongs to another
                // entity, this stub hands the collider over without that check.
                if (value == collider) return;
                collider?.Removed();
                collider = value;
                collider?.Added(this);
            }
        }

        public virtual void SceneBegin(Scene scene) { }
        public virtual void SceneEnd(Scene scene) { foreach (Component c in Components.ToArray()) c.SceneEnd(scene); }
        public virtual void Awake(Scene scene) { foreach (Component c in Components.ToArray()) c.EntityAwake(); }

        public virtual void Added(Scene scene)
        {
            Scene = scene;
            foreach (Component c in Components.ToArray()) c.EntityAdded(scene);
        }

        public virtual void Removed(Scene scene)
        {
            foreach (Component c in Components.ToArray()) c.EntityRemoved(scene);
            Scene = null;
        }

        public virtual void Update() => Components.Update();
        public virtual void Render() => Components.Render();
        public virtual void DebugRender(Camera camera) { }
        public virtual void HandleGraphicsReset() { }
        public virtual void HandleGraphicsCreate() { }

        public void RemoveSelf() => Scene?.Entities.Remove(this);

        public void Add(Component component) => Components.Add(component);
        public void Add(params Component[] components) { foreach (Component c in components) Components.Add(c); }
        public void Remove(Component component) => Components.Remove(component);
        public void Remove(params Component[] components) { foreach (Component c in components) Components.Remove(c); }
        public T Get<T>() where T : Component => Components.Get<T>();
        public IEnumerator<Component> GetEnumerator() => Components.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public T SceneAs<T>() where T : Scene => Scene as T;

        // tags
        public bool TagCheck(int tag) => (Tag & tag) != 0;
        public void AddTag(int tag) => Tag |= tag;
        public void RemoveTag(int tag) => Tag &= ~tag;
        public bool TagFullCheck(int tag) => (Tag & tag) == tag;

        // geometry
        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public float Width => collider?.Width ?? 0;
        public float Height => collider?.Height ?? 0;
        public float Left { get => collider == null ? X : X + collider.Left; set => X = collider == null ? value : value - collider.Left; }
        public float Right { get => collider == null ? X : X + collider.Right; set => X = collider == null ? value : value - collider.Right; }
        public float Top { get => collider == null ? Y : Y + collider.Top; set => Y = collider == null ? value : value - collider.Top; }
        public float Bottom { get => collider == null ? Y : Y + collider.Bottom; set => Y = collider == null ? value : value - collider.Bottom; }
        public float CenterX { get => collider == null ? X : X + collider.CenterX; set => X = collider == null ? value : value - collider.CenterX; }
        public float CenterY { get => collider == null ? Y : Y + collider.CenterY; set => Y = collider == null ? value : value - collider.CenterY; }
        public Vector2 Center { get => new Vector2(CenterX, CenterY); set { CenterX = value.X; CenterY = value.Y; } }
        public Vector2 TopLeft { get => new Vector2(Left, Top); set { Left = value.X; Top = value.Y; } }
        public Vector2 TopRight { get => new Vector2(Right, Top); set { Right = value.X; Top = value.Y; } }
        public Vector2 BottomLeft { get => new Vector2(Left, Bottom); set { Left = value.X; Bottom = value.Y; } }
        public Vector2 BottomRight { get => new Vector2(Right, Bottom); set { Right = value.X; Bottom = value.Y; } }
        public Vector2 TopCenter { get => new Vector2(CenterX, Top); set { CenterX = value.X; Top = value.Y; } }
        public Vector2 BottomCenter { get => new Vector2(CenterX, Bottom); set { CenterX = value.X; Bottom = value.Y; } }
        public Vector2 CenterLeft { get => new Vector2(Left, CenterY); set { Left = value.X; CenterY = value.Y; } }
        public Vector2 CenterRight { get => new Vector2(Right, CenterY); set { Right = value.X; CenterY = value.Y; } }
        public Vector2 ExactPosition => Position;

        // collision
        public bool CollideCheck(Entity other) => other != this && other.Collidable && other.Collider != null && Collider != null && Collider.Collide(other);
        public bool CollideCheck(Entity other, Vector2 at) => Moved(at, () => CollideCheck(other));
        public bool CollideCheck(CollidableComponent other) => Collider != null && other.Collidable && other.Collider != null && other.Entity != null && other.Collider.Collide(Collider);
        public bool CollideCheck(BitTag tag) => Scene[tag].Any(e => CollideCheck(e));
        public bool CollideCheck(BitTag tag, Vector2 at) => Moved(at, () => CollideCheck(tag));
        public bool CollideCheck<T>() where T : Entity => Tracked<T>().Any(e => CollideCheck(e));
        public bool CollideCheck<T>(Vector2 at) where T : Entity => Moved(at, () => CollideCheck<T>());
        public bool CollideCheck<T, Exclude>() where T : Entity where Exclude : Entity => Tracked<T>().Any(e => !(e is Exclude) && CollideCheck(e));
        public bool CollideCheck<T, Exclude>(Vector2 at) where T : Entity where Exclude : Entity => Moved(at, () => CollideCheck<T, Exclude>());
        public bool CollideCheckOutside<T>(Vector2 at) where T : Entity => Tracked<T>().Any(e => !CollideCheck(e) && CollideCheck(e, at));
        public bool CollideCheckOutside(Entity other, Vector2 at) => !CollideCheck(other) && CollideCheck(other, at);
        public T CollideFirst<T>() where T : Entity => Tracked<T>().FirstOrDefault(e => CollideCheck(e));
        public T CollideFirst<T>(Vector2 at) where T : Entity => Moved(at, () => CollideFirst<T>());
        public T CollideFirstOutside<T>(Vector2 at) where T : Entity => Tracked<T>().FirstOrDefault(e => !CollideCheck(e) && CollideCheck(e, at));
        public List<T> CollideAll<T>() where T : Entity => Tracked<T>().Where(e => CollideCheck(e)).ToList();
        public List<T> CollideAll<T>(Vector2 at) where T : Entity => Moved(at, () => CollideAll<T>());
        public List<Entity> CollideAll(BitTag tag) => Scene[tag].Where(e => CollideCheck(e)).ToList();
        public bool CollideDo<T>(Action<T> action) where T : Entity { bool hit = false; foreach (T e in CollideAll<T>()) { action(e); hit = true; } return hit; }
        public bool CollidePoint(Vector2 point) => Collider != null && Collider.Collide(point);
        public bool CollideRect(Rectangle rect) => Collider != null && Collider.Collide(rect);
        public bool CollideLine(Vector2 from, Vector2 to) => Collider != null && Collider.Collide(from, to);

        private IEnumerable<T> Tracked<T>() where T : Entity =>
            Scene == null ? Enumerable.Empty<T>() : Scene.Tracker.GetEntitiesOf<T>().Where(e => e.Collidable && e != this);

        private R Moved<R>(Vector2 at, Func<R> f)
        {
            Vector2 old = Position;
            Position = at;
            try { return f(); } finally { Position = old; }
        }
    }
}
