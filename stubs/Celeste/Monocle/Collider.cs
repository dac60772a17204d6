// Stand-in for the engine's colliders: hitboxes, circles, grids and lists, with plain overlap tests.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public abstract class Collider
    {
        public Entity Entity { get; private set; }
        public Vector2 Position;

        internal virtual void Added(Entity entity) { Entity = entity; }
        internal virtual void Removed() { Entity = null; }

        public abstract float Width { get; set; }
        public abstract float Height { get; set; }
        public abstract float Top { get; set; }
        public abstract float Bottom { get; set; }
        public abstract float Left { get; set; }
        public abstract float Right { get; set; }
        public abstract Collider Clone();
        /// <summary>
        /// Draws nothing in this stub, unlike Monocle, where each collider type draws its outline
        /// for debug rendering.
        /// </summary>
        public virtual void Render(Camera camera, Color color) { }

        public float CenterX { get => Left + Width / 2f; set => Left = value - Width / 2f; }
        public float CenterY { get => Top + Height / 2f; set => Top = value - Height / 2f; }
        public Vector2 Center { get => new Vector2(CenterX, CenterY); set { CenterX = value.X; CenterY = value.Y; } }
        public Vector2 TopLeft { get => new Vector2(Left, Top); set { Left = value.X; Top = value.Y; } }
        public Vector2 Size => new Vector2(Width, Height);
        public float AbsoluteX => (Entity?.X ?? 0) + Position.X;
        public float AbsoluteY => (Entity?.Y ?? 0) + Position.Y;
        public Vector2 AbsolutePosition => (Entity?.Position ?? Vector2.Zero) + Position;
        public float AbsoluteLeft => (Entity?.X ?? 0) + Left;
        public float AbsoluteRight => (Entity?.X ?? 0) + Right;
        public float AbsoluteTop => (Entity?.Y ?? 0) + Top;
        public float AbsoluteBottom => (Entity?.Y ?? 0) + Bottom;
        public Rectangle Bounds => new Rectangle((int)AbsoluteLeft, (int)AbsoluteTop, (int)Width, (int)Height);

        public bool Collide(Entity entity) => entity.Collider != null && Collide(entity.Collider);

        public bool Collide(Collider other)
        {
            switch (other)
            {
                case Hitbox h: return Collide(h);
                case Circle c: return Collide(c);
                case Grid g: return Collide(g);
                case ColliderList l: return Collide(l);
            }
            // An unknown collider type gives false in this stub, unlike Monocle, which throws an
            // exception saying collisions against that type are not implemented.
            return false;
        }

        public abstract bool Collide(Vector2 point);
        public abstract bool Collide(Rectangle rect);
        public abstract bool Collide(Vector2 from, Vector2 to);
        public abstract bool Collide(Hitbox hitbox);
        public abstract bool Collide(Circle circle);
        public abstract bool Collide(ColliderList list);
        public virtual bool Collide(Grid grid) => grid.CollideWith(this);
    }

    public class Hitbox : Collider
    {
        private float width, height;

        public Hitbox(float width, float height, float x = 0, float y = 0)
        {
            this.width = width;
            this.height = height;
            Position = new Vector2(x, y);
        }

        public override float Width { get => width; set => width = value; }
        public override float Height { get => height; set => height = value; }
        public override float Left { get => Position.X; set => Position.X = value; }
        public override float Top { get => Position.Y; set => Position.Y = value; }
        public override float Right { get => Position.X + width; set => Position.X = value - width; }
        public override float Bottom { get => Position.Y + height; set => Position.Y = value - height; }
        public override Collider Clone() => new Hitbox(width, height, Position.X, Position.Y);

        public bool Intersects(Hitbox hitbox) => Intersects(hitbox.AbsoluteLeft, hitbox.AbsoluteTop, hitbox.Width, hitbox.Height);
        public bool Intersects(float x, float y, float w, float h) =>
            AbsoluteRight > x && AbsoluteBottom > y && AbsoluteLeft < x + w && AbsoluteTop < y + h;

        public override bool Collide(Vector2 point) =>
            point.X >= AbsoluteLeft && point.Y >= AbsoluteTop && point.X < AbsoluteRight && point.Y < AbsoluteBottom;
        public override bool Collide(Rectangle rect) => Intersects(rect.X, rect.Y, rect.Width, rect.Height);
        public override bool Collide(Vector2 from, Vector2 to) =>
            Geometry.LineHitsRect(from, to, AbsoluteLeft, AbsoluteTop, width, height);
        public override bool Collide(Hitbox hitbox) => Intersects(hitbox);
        public override bool Collide(Circle circle) =>
            Geometry.CircleHitsRect(circle.AbsolutePosition, circle.Radius, AbsoluteLeft, AbsoluteTop, width, height);
        public override bool Collide(ColliderList list) => list.Collide(this);

        public void SetFromRectangle(Rectangle rect)
        {
            Position = new Vector2(rect.X, rect.Y);
            width = rect.Width;
            height = rect.Height;
        }
    }

    public class Circle : Collider
    {
        public float Radius;

        public Circle(float radius, float x = 0, float y = 0)
        {
            Radius = radius;
            Position = new Vector2(x, y);
        }

        public override float Width { get => Radius * 2; set => Radius = value / 2; }
        public override float Height { get => Radius * 2; set => Radius = value / 2; }
        public override float Left { get => Position.X - Radius; set => Position.X = value + Radius; }
        public override float Top { get => Position.Y - Radius; set => Position.Y = value + Radius; }
        public override float Right { get => Position.X + Radius; set => Position.X = value - Radius; }
        public override float Bottom { get => Position.Y + Radius; set => Position.Y = value - Radius; }
        public override Collider Clone() => new Circle(Radius, Position.X, Position.Y);

        public override bool Collide(Vector2 point) => Vector2.DistanceSquared(AbsolutePosition, point) < Radius * Radius;
        public override bool Collide(Rectangle rect) => Geometry.CircleHitsRect(AbsolutePosition, Radius, rect.X, rect.Y, rect.Width, rect.Height);
        public override bool Collide(Vector2 from, Vector2 to) => Geometry.SegmentDistance(AbsolutePosition, from, to) < Radius;
        public override bool Collide(Hitbox hitbox) => hitbox.Collide(this);
        public override bool Collide(Circle circle) =>
            Vector2.DistanceSquared(AbsolutePosition, circle.AbsolutePosition) < (Radius + circle.Radius) * (Radius + circle.Radius);
        public override bool Collide(ColliderList list) => list.Collide(this);
    }

    public class ColliderList : Collider
    {
        public Collider[] colliders;

        public ColliderList(params Collider[] colliders) { this.colliders = colliders; }

        internal override void Added(Entity entity)
        {
            base.Added(entity);
            foreach (Collider c in colliders) c.Added(entity);
        }

        public void Add(params Collider[] toAdd)
        {
            var list = new List<Collider>(colliders);
            foreach (Collider c in toAdd) { list.Add(c); if (Entity != null) c.Added(Entity); }
            colliders = list.ToArray();
        }

        public void Remove(params Collider[] toRemove)
        {
            var list = new List<Collider>(colliders);
            foreach (Collider c in toRemove) list.Remove(c);
            colliders = list.ToArray();
        }

        private float Min(Func<Collider, float> f) { float v = float.MaxValue; foreach (var c in colliders) v = Math.Min(v, f(c)); return colliders.Length == 0 ? 0 : v; }
        private float Max(Func<Collider, float> f) { float v = float.MinValue; foreach (var c in colliders) v = Math.Max(v, f(c)); return colliders.Length == 0 ? 0 : v; }

        public override float Width { get => Right - Left; set => throw new NotSupportedException(); }
        public override float Height { get => Bottom - Top; set => throw new NotSupportedException(); }
        public override float Left { get => Min(c => c.Left); set { float d = value - Left; foreach (var c in colliders) c.Position.X += d; } }
        public override float Top { get => Min(c => c.Top); set { float d = value - Top; foreach (var c in colliders) c.Position.Y += d; } }
        public override float Right { get => Max(c => c.Right); set { float d = value - Right; foreach (var c in colliders) c.Position.X += d; } }
        public override float Bottom { get => Max(c => c.Bottom); set { float d = value - Bottom; foreach (var c in colliders) c.Position.Y += d; } }
        public override Collider Clone() => new ColliderList(Array.ConvertAll(colliders, c => c.Clone()));

        private bool Any(Func<Collider, bool> f) { foreach (var c in colliders) if (f(c)) return true; return false; }
        public override bool Collide(Vector2 point) => Any(c => c.Collide(point));
        public override bool Collide(Rectangle rect) => Any(c => c.Collide(rect));
        public override bool Collide(Vector2 from, Vector2 to) => Any(c => c.Collide(from, to));
        public override bool Collide(Hitbox hitbox) => Any(c => c.Collide(hitbox));
        public override bool Collide(Circle circle) => Any(c => c.Collide(circle));
        public override bool Collide(ColliderList list) => Any(c => c.Collide(list));
        public override bool Collide(Grid grid) => Any(c => c.Collide(grid));
    }

    /// <summary>Solid cells of a tile grid, each CellWidth x CellHeight.</summary>
    public class Grid : Collider
    {
        public VirtualMap<bool> Data;
        public float CellWidth, CellHeight;

        public Grid(int cellsX, int cellsY, float cellWidth, float cellHeight)
        {
            Data = new VirtualMap<bool>(cellsX, cellsY, false);
            CellWidth = cellWidth;
            CellHeight = cellHeight;
        }

        public Grid(float cellWidth, float cellHeight, bool[,] solids)
        {
            CellWidth = cellWidth;
            CellHeight = cellHeight;
            Data = new VirtualMap<bool>(solids.GetLength(0), solids.GetLength(1), false);
            for (int x = 0; x < CellsX; x++) for (int y = 0; y < CellsY; y++) Data[x, y] = solids[x, y];
        }

        public int CellsX => Data.Columns;
        public int CellsY => Data.Rows;
        public bool this[int x, int y] { get => x >= 0 && y >= 0 && x < CellsX && y < CellsY && Data[x, y]; set => Data[x, y] = value; }

        public override float Width { get => CellWidth * CellsX; set => throw new NotSupportedException(); }
        public override float Height { get => CellHeight * CellsY; set => throw new NotSupportedException(); }
        public override float Left { get => Position.X; set => Position.X = value; }
        public override float Top { get => Position.Y; set => Position.Y = value; }
        public override float Right { get => Position.X + Width; set => Position.X = value - Width; }
        public override float Bottom { get => Position.Y + Height; set => Position.Y = value - Height; }
        public override Collider Clone()
        {
            var g = new Grid(CellsX, CellsY, CellWidth, CellHeight) { Position = Position };
            for (int x = 0; x < CellsX; x++) for (int y = 0; y < CellsY; y++) g.Data[x, y] = Data[x, y];
            return g;
        }

        public bool Collide(float x, float y, float w, float h)
        {
            int x0 = (int)Math.Floor((x - AbsoluteLeft) / CellWidth), y0 = (int)Math.Floor((y - AbsoluteTop) / CellHeight);
            int x1 = (int)Math.Ceiling((x + w - AbsoluteLeft) / CellWidth) - 1, y1 = (int)Math.Ceiling((y + h - AbsoluteTop) / CellHeight) - 1;
            for (int cx = Math.Max(0, x0); cx <= Math.Min(CellsX - 1, x1); cx++)
                for (int cy = Math.Max(0, y0); cy <= Math.Min(CellsY - 1, y1); cy++)
                    if (Data[cx, cy]) return true;
            return false;
        }

        public override bool Collide(Vector2 point) =>
            this[(int)Math.Floor((point.X - AbsoluteLeft) / CellWidth), (int)Math.Floor((point.Y - AbsoluteTop) / CellHeight)];
        public override bool Collide(Rectangle rect) => Collide(rect.X, rect.Y, rect.Width, rect.Height);
        public override bool Collide(Vector2 from, Vector2 to)
        {
            float len = Vector2.Distance(from, to);
            int steps = Math.Max(1, (int)(len / Math.Min(CellWidth, CellHeight) * 2));
            for (int i = 0; i <= steps; i++) if (Collide(Vector2.Lerp(from, to, i / (float)steps))) return true;
            return false;
        }
        public override bool Collide(Hitbox hitbox) => Collide(hitbox.AbsoluteLeft, hitbox.AbsoluteTop, hitbox.Width, hitbox.Height);
        public override bool Collide(Circle circle) => Collide(circle.AbsoluteLeft, circle.AbsoluteTop, circle.Width, circle.Height);
        public override bool Collide(ColliderList list) => list.Collide(this);
        /// <summary>
        /// Grid-to-grid always gives false in this stub, unlike Monocle, which throws a
        /// NotImplementedException here.
        /// </summary>
        public override bool Collide(Grid grid) => false;
        internal bool CollideWith(Collider other) => other switch
        {
            Hitbox h => Collide(h),
            Circle c => Collide(c),
            ColliderList l => l.Collide(this),
            _ => false
        };
    }

    internal static class Geometry
    {
        public static bool CircleHitsRect(Vector2 c, float r, float x, float y, float w, float h)
        {
            float nx = Math.Clamp(c.X, x, x + w), ny = Math.Clamp(c.Y, y, y + h);
            return (c.X - nx) * (c.X - nx) + (c.Y - ny) * (c.Y - ny) < r * r;
        }

        public static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = ab == Vector2.Zero ? 0 : Math.Clamp(Vector2.Dot(p - a, ab) / ab.LengthSquared(), 0, 1);
            return Vector2.Distance(p, a + ab * t);
        }

        public static bool LineHitsRect(Vector2 a, Vector2 b, float x, float y, float w, float h)
        {
            // Liang-Barsky clipping of the segment against the rectangle.
            float t0 = 0, t1 = 1, dx = b.X - a.X, dy = b.Y - a.Y;
            float[] p = { -dx, dx, -dy, dy }, q = { a.X - x, x + w - a.X, a.Y - y, y + h - a.Y };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0) { if (q[i] < 0) return false; continue; }
                float t = q[i] / p[i];
                if (p[i] < 0) t0 = Math.Max(t0, t); else t1 = Math.Min(t1, t);
                if (t0 > t1) return false;
            }
            return true;
        }
    }

    public class VirtualMap<T>
    {
        private readonly T[,] data;
        public readonly T EmptyValue;
        public int Columns { get; }
        public int Rows { get; }

        public VirtualMap(int columns, int rows, T emptyValue = default)
        {
            Columns = columns;
            Rows = rows;
            EmptyValue = emptyValue;
            data = new T[columns, rows];
            for (int x = 0; x < columns; x++) for (int y = 0; y < rows; y++) data[x, y] = emptyValue;
        }

        public VirtualMap(T[,] data, T emptyValue = default) : this(data.GetLength(0), data.GetLength(1), emptyValue)
        {
            for (int x = 0; x < Columns; x++) for (int y = 0; y < Rows; y++) this.data[x, y] = data[x, y];
        }

        public T this[int x, int y]
        {
            get => x >= 0 && y >= 0 && x < Columns && y < Rows ? data[x, y] : EmptyValue;
            set { if (x >= 0 && y >= 0 && x < Columns && y < Rows) data[x, y] = value; }
        }
    }
}
