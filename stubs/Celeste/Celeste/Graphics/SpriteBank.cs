// Stand-in for the game's sprite bank: sprite ids and their animations read from the mod's
// Graphics/Sprites.xml (<Sprites><ID path="..." start="..."><Anim id path delay frames goto/><Loop .../>
// <Center/><Justify x y/><Origin x y/></ID></Sprites>); every frame is a blank texture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>
    /// An id that is missing from the file yields an empty sprite here, whereas the game's
    /// SpriteBank throws for an unknown id.
    /// </summary>
    public class SpriteBank
    {
        private readonly Atlas atlas;
        private readonly Dictionary<string, SpriteData> sprites = new Dictionary<string, SpriteData>(StringComparer.OrdinalIgnoreCase);

        public SpriteBank(Atlas atlas, string xmlPath)
        {
            this.atlas = atlas;
            if (xmlPath == null) return;
            foreach (XElement e in XDocument.Load(xmlPath).Root.Elements()) sprites[e.Name.LocalName] = new SpriteData(atlas, e);
        }

        public bool Has(string id) => sprites.ContainsKey(id);

        /// <summary>A sprite with the id's animations; an unknown id gives a sprite with none.</summary>
        public Sprite Create(string id) => sprites.TryGetValue(id, out SpriteData data) ? data.Create() : new Sprite(atlas, "");
    }

    public class SpriteData
    {
        private readonly Atlas atlas;
        private readonly XElement xml;

        public SpriteData(Atlas atlas, XElement xml)
        {
            this.atlas = atlas;
            this.xml = xml;
        }

        private static float F(XElement e, string name, float def) =>
            e.Attribute(name) == null ? def : float.Parse((string)e.Attribute(name), CultureInfo.InvariantCulture);

        /// <summary>Frame lists such as "0-3,5" or "2*4" (frame 2 four times).</summary>
        private static int[] Frames(string text)
        {
            if (string.IsNullOrEmpty(text)) return new int[0];
            var list = new List<int>();
            foreach (string part in text.Split(','))
            {
                if (part.Contains('-')) { string[] ab = part.Split('-'); int a = int.Parse(ab[0]), b = int.Parse(ab[1]); for (int i = a; i <= b; i++) list.Add(i); }
                else if (part.Contains('*')) { string[] ab = part.Split('*'); list.AddRange(Enumerable.Repeat(int.Parse(ab[0]), int.Parse(ab[1]))); }
                else list.Add(int.Parse(part));
            }
            return list.ToArray();
        }

        public Sprite Create()
        {
            var sprite = new Sprite(atlas, (string)xml.Attribute("path") ?? "");
            foreach (XElement e in xml.Elements())
            {
                string id = (string)e.Attribute("id"), path = (string)e.Attribute("path") ?? "";
                float delay = F(e, "delay", 0.1f);
                switch (e.Name.LocalName)
                {
                    case "Anim": sprite.Add(id, path, delay, (string)e.Attribute("goto"), Frames((string)e.Attribute("frames"))); break;
                    case "Loop": sprite.AddLoop(id, path, delay, Frames((string)e.Attribute("frames"))); break;
                }
            }
            string start = (string)xml.Attribute("start");
            if (start != null) sprite.Play(start);
            foreach (XElement e in xml.Elements())
                switch (e.Name.LocalName)
                {
                    case "Center": sprite.CenterOrigin(); break;
                    case "Justify": sprite.JustifyOrigin(new Vector2(F(e, "x", 0.5f), F(e, "y", 0.5f))); break;
                    case "Origin": sprite.Origin = new Vector2(F(e, "x", 0), F(e, "y", 0)); break;
                }
            return sprite;
        }
    }
}
