/*
 * Spawns a GameOfLifeBomb at its center when the level wakes. The bomb is built from a texture, a
 * color parsed from a string, and a type name read from the map data. Generate can be called again
 * to replace the bomb: the previous one is removed first, so each call leaves one bomb from this
 * generator in the level. The generator passes itself to each bomb it creates.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Import;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("BelveRel/GameOfLifeBombGenerator")]
    internal class GameOfLifeBombGenerator : Entity
    {
        private Level level;
        private GameOfLifeBomb bomb;
        private MTexture texture_bomb;
        private Microsoft.Xna.Framework.Color color_bomb;
        private string type_bomb;

        public GameOfLifeBombGenerator(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data.Position + offset)
        {
            texture_bomb = GFX.Game[data.Attr("textureBomb", "")];
            color_bomb = Methods.GetColorFromString(data.Attr("colorBomb", ""));
            type_bomb = data.Attr("typeBomb", "pixel");
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            level = scene as Level;
            Generate();
        }

        public void Generate()
        {
            if (bomb != null)
            {
                bomb.RemoveSelf();
            }
            level.Add(bomb = new GameOfLifeBomb(this, Center, texture_bomb, color_bomb, type_bomb));
        }
    }
}
