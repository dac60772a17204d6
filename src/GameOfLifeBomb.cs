/*
 * A holdable bomb that, each frame until it explodes, asks every GameOfLife found when it was
 * added whether its center sits on a live cell. The field that is hit calls Explode and records
 * the cleared cells through AddExplodePoint. After that the bomb stops drawing its texture while
 * the field flashes those cells for 0.6 s. When the time is up it calls the field's RemoveBomb,
 * asks its generator, if it has one, for a new bomb, and removes itself.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/GameOfLifeBomb")]
    class GameOfLifeBomb : Portaline.IHoldable
    {
        /// <summary>
        /// A snapshot taken in Added, so fields added to the level afterwards are never checked.
        /// </summary>
        List<GameOfLife> list_fields;
        /// <summary>
        /// Null for bombs placed in the map, and set for bombs made by a generator, which are
        /// replaced after exploding.
        /// </summary>
        private Portaline.GameOfLifeBombGenerator gen;
        private GameOfLife field;
        private List<Point> list_coords_explode;
        private Color color;
        /// <summary>
        /// "small", "medium" or "big" set the cleared shape; any other value clears only the cell
        /// that was hit.
        /// </summary>
        private string type;
        /// <summary>
        /// Starts counting down only after the explosion.
        /// </summary>
        private float ttl;
        private bool is_exploded;

        public GameOfLifeBomb(EntityData data, Vector2 offset) : base(data.Position + offset, "")
        {
            this.texture = GFX.Game[data.Attr("texture", "")];
            this.color = Methods.GetColorFromString(data.Attr("color", "Blue"));
            this.type = data.Attr("type", "");
            this.ttl = 0.6f;
        }

        public GameOfLifeBomb(Portaline.GameOfLifeBombGenerator gen, Vector2 center, MTexture texture, Color color, string type) : base(center, "")
        {
            this.gen = gen;
            this.texture = texture;
            this.color = color;
            this.type = type;
            this.ttl = 0.6f;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            this.level = scene as Level;
            this.list_fields = level.Entities.FindAll<GameOfLife>();
        }

        public override void Update()
        {
            base.Update();
            if (!is_exploded)
            {
                foreach (GameOfLife f in list_fields)
                {
                    f.CheckBombOnField(this);
                }
            }
            else
            {
                ttl -= Engine.DeltaTime;
                if (ttl < 0)
                {
                    // field was set by Explode, which runs before is_exploded becomes true, so it
                    // is not null here.
                    field.RemoveBomb(this);
                    if (gen != null)
                    {
                        gen.Generate();
                    }
                    RemoveSelf();
                }
            }
        }

        public override void Render()
        {
            if (!is_exploded)
            {
                texture.DrawCentered(Center);
            }
        }

        public void Explode(GameOfLife field)
        {
            this.field = field;
            // A new list is made for each explosion, and the field fills it through
            // AddExplodePoint.
            list_coords_explode = new List<Point>();
            is_exploded = true;
        }

        public void AddExplodePoint(int cx, int cy)
        {
            list_coords_explode.Add(new Point(cx, cy));
        }

        public Color GetColor => color;

        public List<Point> GetListCoords => list_coords_explode;

        public string GetBombType => type;

        /// <summary>
        /// The bomb shows while ttl % 0.1 is at most 0.05, so it blinks about ten times a second.
        /// At ttl 0.53 it is visible, and at ttl 0.57 it is hidden.
        /// </summary>
        public bool isVisible => (ttl % 0.1f) <= 0.05f;
    }
}
