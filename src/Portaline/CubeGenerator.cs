/*
 * Spawns a holdable (a cube or a turret variant) at its position and keeps one alive. While active
 * and auto-generating, it replaces that holdable on any frame it is found missing, dead, out of
 * the scene or fallen below the level. Awake first adopts an existing Cube whose generator ID
 * matches, so a cube already placed in the map is tracked rather than doubled. GenerateCube kills
 * the previous holdable before adding a new one. Activate turns the generator on and forces a
 * fresh spawn.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/CubeGenerator")]
    class CubeGenerator : Entity
    {
        private Level level;
        private Sprite sprite;
        /// <summary>
        /// The one holdable this generator owns. It is null until adopted in Awake or created by
        /// GenerateCube, and it is replaced on every spawn.
        /// </summary>
        private IHoldable cube;

        private SignalGetComponent signal;
        private string gen_id, gen_type, color, color_cube;
        private bool is_active, is_autogenerate, is_collidable;
		public CubeGenerator(EntityData data, Vector2 offset)
			: base(data.Position + offset)
        {
            gen_id = data.Attr("genID", "");
            gen_type = data.Attr("genType");
            // Falls back to the lowercase key when genType is empty or absent.
            if (gen_type == "")
                gen_type = data.Attr("gentype");

            is_active = data.Bool("activatedOnStart", true);
            is_autogenerate = data.Bool("autogenerate", true);
            is_collidable = data.Bool("collidable");
            color_cube = data.Attr("colorCube", "");

            signal = new SignalGetComponent(data);

            color = data.Attr("color", "");
            // "Invisible" skips the sprite entirely, so sprite stays null. Any other value names
            // the animation to play.
            if (color != "Invisible")
            {
                Add(sprite = GFX.SpriteBank.Create("Portal_CubeGenerator"));
                sprite.Play(color);
            }
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
            // Three solids form a box open at the bottom: a 24×4 roof spanning -12 to +12 in x,
            // and two 6×24 side walls that leave a 12 px gap from -6 to +6, where new holdables
            // appear.
            if (is_collidable)
            {
                level.Add(new Solid(Center + new Vector2(-12, -12), 24, 4, true));
                level.Add(new Solid(Center + new Vector2(-12, -12), 6, 24, true));
                level.Add(new Solid(Center + new Vector2(6, -12), 6, 24, true));
            }
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            // With an empty ID nothing is adopted and cube stays null, so the first active Update
            // spawns one.
            if (gen_id != "")
            {
                // Only Cube instances are searched; turret types are never adopted here.
                cube = level.Entities.FindAll<Cube>().FirstOrDefault(t => t.GetGeneratorID == gen_id);
            }
        }

        public override void Update()
        {
            base.Update();
            if (is_active && is_autogenerate)
            {
                // Respawns when the cube is missing, dead or removed from the scene. A cube that
                // fell more than 32 px below the level also counts, unless it is being held. A cube
                // still being added counts as there.
                if (cube == null || cube.GetState == HoldableState.Dead || !level.Entities.Contains(cube))
                {
                    GenerateCube();
                }
                else if (cube.GetState != HoldableState.Holding &&
                    cube.Center.Y > level.Bounds.Bottom + 32)
                {
                    GenerateCube();
                }
            }
        }

        /// <summary>
        /// Spawns immediately even if a holdable already exists, because GenerateCube kills the old
        /// one.
        /// </summary>
        public void Activate()
        {
            is_active = true;
            GenerateCube();
        }

        public void GenerateCube()
        {
            if (cube != null)
            {
                cube.Die();
            }
            // New holdables appear 6 px below the generator's center, inside the walls added when
            // collidable.
            Vector2 center = Center + new Vector2(0f, 6f);
            switch (gen_type)
            {
                // "TurretCompanion" and "Turret" both build a TurretCompanion. "TurretNormal"
                // builds a plain Turret and "CubeHeavy" passes "heavy" to Cube. Any other value,
                // including empty, gives a plain Cube.
                case "TurretCompanion":
                    cube = new TurretCompanion(center, true, true);
                    break;
                case "Turret":
                    cube = new TurretCompanion(center, true, true);
                    break;
                case "TurretNormal":
                    cube = new Turret(center, true);
                    break;
                case "CubeHeavy":
                    cube = new Cube(center, color_cube, "heavy");
                    break;
                default:
                    cube = new Cube(center, color_cube);
                    break;
            }
            level.Add(cube);
            // Lower depth draws in front, so a holdable that would cover the generator is moved
            // one step behind it.
            if (cube.Depth < this.Depth)
                cube.Depth = this.Depth + 1;
        }

        public SignalGetComponent GetSignalComponent { get { return signal; } }
        public string GetGeneratorID { get { return gen_id; } }
        public bool isCollidable { get { return is_collidable; } }
    }
}
