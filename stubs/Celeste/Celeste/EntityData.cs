// Stand-in for the game's map data: entity data, level data, map data and the packed element tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>
    /// These classes hold map data as plain fields and never read map files, and where the game
    /// derives a value, this stub may give a fixed one.
    /// </summary>
    public class EntityData
    {
        public int ID;
        public string Name;
        public LevelData Level;
        public Vector2 Position;
        public Vector2 Origin;
        public int Width;
        public int Height;
        public Vector2[] Nodes = new Vector2[0];
        public Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool Has(string key) => Values != null && Values.ContainsKey(key);

        private bool TryGet(string key, out string value)
        {
            value = null;
            if (Values == null || !Values.TryGetValue(key, out object o) || o == null) return false;
            value = Convert.ToString(o, CultureInfo.InvariantCulture);
            return true;
        }

        public string Attr(string key, string defaultValue = "") => TryGet(key, out string v) ? v : defaultValue;
        public bool Bool(string key, bool defaultValue = false) => TryGet(key, out string v) && bool.TryParse(v, out bool b) ? b : defaultValue;
        public float Float(string key, float defaultValue = 0f) =>
            TryGet(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        public int Int(string key, int defaultValue = 0) =>
            TryGet(key, out string v) && (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)
                || float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) && (i = (int)f) == i) ? i : defaultValue;
        public char Char(string key, char defaultValue = '0') => TryGet(key, out string v) && v.Length > 0 ? v[0] : defaultValue;
        public T Enum<T>(string key, T defaultValue = default) where T : struct =>
            TryGet(key, out string v) && System.Enum.TryParse(v, true, out T e) ? e : defaultValue;
        public Color HexColor(string key, Color defaultValue = default) =>
            TryGet(key, out string v) && v.Length >= 6 ? Calc.HexToColor(v) : defaultValue;

        public Vector2[] NodesOffset(Vector2 offset) => Nodes.Select(n => n + offset).ToArray();
        public Vector2[] NodesWithPosition(Vector2 offset) => new[] { Position + offset }.Concat(NodesOffset(offset)).ToArray();
        public Vector2? FirstNodeNullable(Vector2? offset = null) => Nodes.Length == 0 ? null : Nodes[0] + (offset ?? Vector2.Zero);
    }

    public struct EntityID
    {
        public static readonly EntityID None = new EntityID("null", -1);
        public string Level;
        public int ID;

        public EntityID(string level, int entityId)
        {
            Level = level;
            ID = entityId;
        }

        public string Key => Level + ":" + ID;
        public override string ToString() => Key;
    }

    public class LevelData
    {
        public string Name;
        public Rectangle Bounds;
        public string Solids = "";
        public string Bg = "";
        public List<EntityData> Entities = new List<EntityData>();
        public List<EntityData> Triggers = new List<EntityData>();
        public List<Vector2> Spawns = new List<Vector2>();
        public string Music = "";
        public bool Dark;
        public bool Underwater;
        public bool Space;

        public Vector2 Position { get => new Vector2(Bounds.X, Bounds.Y); set { Bounds.X = (int)value.X; Bounds.Y = (int)value.Y; } }
        public Vector2 Size => new Vector2(Bounds.Width, Bounds.Height);
        /// <summary>
        /// This is always 0 here, whereas in the game TileBounds is the room's bounds as a
        /// rectangle measured in tiles.
        /// </summary>
        public int TileBounds => 0;
    }

    public class MapData
    {
        public AreaKey Area;
        public string Filename = "";
        public List<LevelData> Levels = new List<LevelData>();
        public BinaryPacker.Element Foreground;
        public BinaryPacker.Element Background;
        public MapMetaModeProperties Meta;

        public LevelData Get(string levelName) => Levels.FirstOrDefault(l => l.Name == levelName);
        public Rectangle Bounds
        {
            get
            {
                if (Levels.Count == 0) return Rectangle.Empty;
                Rectangle r = Levels[0].Bounds;
                foreach (LevelData l in Levels) r = Rectangle.Union(r, l.Bounds);
                return r;
            }
        }
        public LevelData GetAt(Vector2 at) => Levels.FirstOrDefault(l => l.Bounds.Contains((int)at.X, (int)at.Y));
    }

    public class MapMetaModeProperties { }

    public struct AreaKey
    {
        public int ID;
        public AreaMode Mode;
        public string SID;
        /// <summary>
        /// Every key gets the same fixed SID and level set whatever its ID, whereas the game looks
        /// both up from the area's data.
        /// </summary>
        public AreaKey(int id, AreaMode mode = AreaMode.Normal) { ID = id; Mode = mode; SID = "BelveRel/Map"; }
        public string GetSID() => SID;
        public string LevelSet => "BelveRel";
    }

    public enum AreaMode { Normal, BSide, CSide }

    public static class BinaryPacker
    {
        public class Element
        {
            public string Package;
            public string Name;
            public Dictionary<string, object> Attributes = new Dictionary<string, object>();
            public List<Element> Children = new List<Element>();

            public bool HasAttr(string name) => Attributes != null && Attributes.ContainsKey(name);

            public string Attr(string name, string defaultValue = "") =>
                Attributes != null && Attributes.TryGetValue(name, out object o) && o != null ? Convert.ToString(o, CultureInfo.InvariantCulture) : defaultValue;
            public bool AttrBool(string name, bool defaultValue = false) => bool.TryParse(Attr(name, null), out bool b) ? b : defaultValue;
            public float AttrFloat(string name, float defaultValue = 0f) =>
                float.TryParse(Attr(name, null), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
            public int AttrInt(string name, int defaultValue = 0) =>
                int.TryParse(Attr(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }
    }
}
