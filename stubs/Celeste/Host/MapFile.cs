// Stand-in for the game's map loading: reads the host's XML map file (rooms with solids, entities,
// triggers; backgrounds and foregrounds) into MapData, LevelData and EntityData.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Host
{
    public static class MapFile
    {
        private static readonly HashSet<string> placement = new HashSet<string> { "name", "id", "x", "y", "width", "height" };

        public static MapData Load(string path)
        {
            // Celeste loads maps from binary .bin files through BinaryPacker, but this stub reads
            // an XML file instead.
            XElement root = XDocument.Load(path).Root;
            // Each map file is its own area, named after the file.
            var map = new MapData { Filename = path, Area = new AreaKey(0) { SID = "BelveRel/" + System.IO.Path.GetFileNameWithoutExtension(path) } };
            foreach (XElement level in root.Elements("level"))
            {
                // A room without width or height gets 320 by 184 here, where the game reads each
                // room's size from the map file.
                var data = new LevelData
                {
                    Name = (string)level.Attribute("name"),
                    Bounds = new Rectangle(Int(level, "x"), Int(level, "y"), Int(level, "width", 320), Int(level, "height", 184)),
                    Solids = level.Element("solids")?.Value ?? ""
                };
                foreach (XElement e in level.Element("entities")?.Elements("entity") ?? Enumerable.Empty<XElement>())
                {
                    EntityData entity = Entity(e, data);
                    if (entity.Name == "player") data.Spawns.Add(new Vector2(data.Bounds.X, data.Bounds.Y) + entity.Position);
                    data.Entities.Add(entity);
                }
                foreach (XElement e in level.Element("triggers")?.Elements("entity") ?? Enumerable.Empty<XElement>())
                    data.Triggers.Add(Entity(e, data));
                map.Levels.Add(data);
            }
            map.Background = Element(root.Element("backgrounds") ?? new XElement("backgrounds"));
            map.Foreground = Element(root.Element("foregrounds") ?? new XElement("foregrounds"));
            return map;
        }

        private static int Int(XElement e, string name, int defaultValue = 0) =>
            e.Attribute(name) == null ? defaultValue : (int)float.Parse((string)e.Attribute(name), CultureInfo.InvariantCulture);

        private static EntityData Entity(XElement e, LevelData level)
        {
            var data = new EntityData
            {
                Name = (string)e.Attribute("name"),
                ID = Int(e, "id"),
                Level = level,
                Position = new Vector2(Int(e, "x"), Int(e, "y")),
                Width = Int(e, "width"),
                Height = Int(e, "height"),
                Nodes = e.Elements("node").Select(n => new Vector2(Int(n, "x"), Int(n, "y"))).ToArray()
            };
            foreach (XAttribute a in e.Attributes())
                if (!placement.Contains(a.Name.LocalName)) data.Values[a.Name.LocalName] = a.Value;
            // A <values .../> child gives keys the placement attributes take, e.g. an entity's own "name".
            foreach (XAttribute a in e.Elements("values").Attributes()) data.Values[a.Name.LocalName] = a.Value;
            return data;
        }

        private static BinaryPacker.Element Element(XElement e) => new BinaryPacker.Element
        {
            Name = e.Name.LocalName == "backdrop" ? (string)e.Attribute("name") : e.Name.LocalName,
            Attributes = e.Attributes().Where(a => a.Name.LocalName != "name" || e.Name.LocalName != "backdrop")
                .ToDictionary(a => a.Name.LocalName, a => (object)a.Value),
            Children = e.Elements().Select(Element).ToList()
        };
    }
}
