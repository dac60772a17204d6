// Stand-in for the engine's components and the entity's component list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class Component
    {
        public Entity Entity { get; private set; }
        public bool Active;
        public bool Visible;

        public Component(bool active, bool visible)
        {
            Active = active;
            Visible = visible;
        }

        public Scene Scene => Entity?.Scene;
        public T SceneAs<T>() where T : Scene => Scene as T;
        public T EntityAs<T>() where T : Entity => Entity as T;

        public virtual void Added(Entity entity)
        {
            Entity = entity;
            if (Scene != null) Scene.Tracker.ComponentAdded(this);
        }

        public virtual void Removed(Entity entity)
        {
            if (Scene != null) Scene.Tracker.ComponentRemoved(this);
            Entity = null;
        }

        public virtual void EntityAdded(Scene scene) => scene.Tracker.ComponentAdded(this);
        public virtual void EntityRemoved(Scene scene) => scene.Tracker.ComponentRemoved(this);
        public virtual void EntityAwake() { }
        public virtual void SceneEnd(Scene scene) { }
        public virtual void Update() { }
        public virtual void Render() { }
        public virtual void DebugRender(Camera camera) { }
        public virtual void HandleGraphicsReset() { }
        public virtual void HandleGraphicsCreate() { }

        public void RemoveSelf() => Entity?.Remove(this);
    }

    /// <summary>A component with its own collider, checked against entities.</summary>
    public class CollidableComponent : Component
    {
        public bool Collidable;
        private Collider collider;

        public CollidableComponent(bool active, bool visible, bool colllidable) : base(active, visible) { Collidable = colllidable; }

        public Collider Collider
        {
            get => collider ?? Entity?.Collider;
            set { collider = value; if (Entity != null) collider?.Added(Entity); }
        }

        public override void Added(Entity entity)
        {
            base.Added(entity);
            collider?.Added(entity);
        }

        public bool Check(Entity entity) => Collidable && Collider != null && entity.Collider != null && Collider.Collide(entity.Collider);
    }

    public class ComponentList : IEnumerable<Component>, IEnumerable
    {
        public Entity Entity { get; private set; }
        private readonly List<Component> components = new List<Component>();
        private bool updating;
        private readonly List<Component> toAdd = new List<Component>(), toRemove = new List<Component>();

        internal ComponentList(Entity entity) { Entity = entity; }

        public int Count => components.Count;
        public Component this[int index] => components[index];

        public void Add(Component component)
        {
            if (component == null || components.Contains(component)) return;
            if (updating) { if (!toAdd.Contains(component)) toAdd.Add(component); return; }
            components.Add(component);
            component.Added(Entity);
        }

        public void Remove(Component component)
        {
            if (component == null) return;
            if (updating) { toAdd.Remove(component); if (!toRemove.Contains(component)) toRemove.Add(component); return; }
            if (components.Remove(component)) component.Removed(Entity);
        }

        public void RemoveAll<T>() where T : Component { foreach (T c in GetAll<T>().ToList()) Remove(c); }

        internal void Update()
        {
            updating = true;
            foreach (Component c in components) if (c.Active && c.Entity == Entity && !toRemove.Contains(c)) c.Update();
            updating = false;
            foreach (Component c in toRemove) if (components.Remove(c)) c.Removed(Entity);
            toRemove.Clear();
            foreach (Component c in toAdd) { components.Add(c); c.Added(Entity); }
            toAdd.Clear();
        }

        internal void Render() { foreach (Component c in components.ToArray()) if (c.Visible) c.Render(); }

        public T Get<T>() where T : Component => components.OfType<T>().FirstOrDefault() ?? toAdd.OfType<T>().FirstOrDefault();
        public IEnumerable<T> GetAll<T>() where T : Component => components.OfType<T>();
        public Component[] ToArray() => components.ToArray();
        public IEnumerator<Component> GetEnumerator() => components.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
