// Stand-in for the engine's textures and atlases: a texture is a named blank rectangle; drawing draws nothing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class MTexture
    {
        public string AtlasPath;
        public int Width { get; private set; }
        public int Height { get; private set; }

        public MTexture(string atlasPath, int width, int height)
        {
            AtlasPath = atlasPath;
            Width = width;
            Height = height;
        }

        public MTexture GetSubtexture(int x, int y, int width, int height) =>
            new MTexture(AtlasPath, width, height);

        public override string ToString() => AtlasPath ?? "";

        public void Draw(Vector2 position) { }
        public void Draw(Vector2 position, Vector2 origin, Color color) { }
        public void Draw(Vector2 position, Vector2 origin, Color color, float scale) { }
        public void Draw(Vector2 position, Vector2 origin, Color color, float scale, float rotation) { }
        public void Draw(Vector2 position, Vector2 origin, Color color, Vector2 scale) { }
        public void Draw(Vector2 position, Vector2 origin, Color color, Vector2 scale, float rotation) { }
        public void DrawCentered(Vector2 position) { }
        public void DrawCentered(Vector2 position, Color color) { }
        public void DrawCentered(Vector2 position, Color color, float scale) { }
        public void DrawCentered(Vector2 position, Color color, float scale, float rotation) { }
        public void DrawCentered(Vector2 position, Color color, Vector2 scale) { }
    }

    /// <summary>A texture atlas that answers any path with a blank 8x8 texture (kept, so the same path gives the same texture).</summary>
    public class Atlas
    {
        private readonly Dictionary<string, MTexture> textures = new Dictionary<string, MTexture>(StringComparer.OrdinalIgnoreCase);

        public MTexture this[string id]
        {
            get
            {
                id = id.Replace('\\', '/');
                if (!textures.TryGetValue(id, out MTexture t)) textures[id] = t = new MTexture(id, 8, 8);
                return t;
            }
        }

        public bool Has(string id) => true;

        /// <summary>The numbered frames of an animation: key00 .. key03, four blank frames.</summary>
        public List<MTexture> GetAtlasSubtextures(string key)
        {
            var list = new List<MTexture>();
            for (int i = 0; i < 4; i++) list.Add(this[key + i.ToString("00")]);
            return list;
        }
    }
}
