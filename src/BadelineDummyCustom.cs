/*
 * A Badeline copy, placed from map data or built in code, that follows a parent, or the player
 * when none is given. With appearOnFlag set it stays hidden until that session flag is true, then
 * appears. When the parent leaves the level or the flag is cleared while a player exists, it adds
 * a fresh copy at its own position, which waits for the flag again, and then vanishes itself.
 * While shown it moves in one of three styles chosen by behaviour, and it faces the parent unless
 * facing is fixed.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Linq;

namespace Celeste.Mod.BelveRel {

    [CustomEntity("BelveRel/BadelineDummyCustom")]
    internal class BadelineDummyCustom : BadelineDummy {

        private Level level;
        private Entity parent;
        private float dx;
        private float dy;
        private float radius;
        private string move_behaviour;
        private string flag_appear;
        private string facing;
        private bool is_appeared;
        private bool is_silent;
        private bool is_moving;


        /// <summary>
        /// Map constructor defaults: the trailing style, dx 24, dy 16, silent appear, no flag, auto
        /// facing and depth -20000.
        /// </summary>
        public BadelineDummyCustom(EntityData data, Vector2 offset) : base(data.Position + offset) {

            move_behaviour = data.Attr("behaviour", "");
            dx = data.Float("dx", 24);
            dy = data.Float("dy", 16);
            is_silent = data.Bool("silentAppear", true);
            flag_appear = data.Attr("appearOnFlag", "");
            facing = data.Attr("facing", "auto").ToLower();
            // Moves as the code constructor's defaults do, so behaviour, dx and dy take effect.
            is_moving = true; radius = 27;

            Depth = data.Int("depth", -20000);
            AddTag((int)Tags.Persistent);
        }


        /// <summary>
        /// dx, dy and facing take fixed defaults here; the replacement made in Update overrides
        /// them afterwards.
        /// </summary>
        public BadelineDummyCustom(Entity parent, Vector2 position, string move_behaviour = "", float radius = 27, bool is_moving = true,
                                   bool is_silent = true, string flag_appear = "") : base(position) {

            this.parent = parent;
            this.move_behaviour = move_behaviour;
            this.dx = 24;
            this.dy = 16;
            this.facing = "auto";
            this.radius = radius;
            this.is_moving = is_moving;
            this.is_silent = is_silent;
            this.flag_appear = flag_appear;

            Depth = -20000;
            AddTag((int)Tags.Persistent);
        }


        public override void Awake(Scene scene) {
            base.Awake(scene);

            level = scene as Level;

            // With no parent given (the map constructor never sets one), the copy takes the
            // current player.
            if (parent == null) {
                parent = level.Tracker.GetEntity<Player>();
            }

            Floatness = 4;

            // With no flag the copy appears at once; otherwise it starts hidden and Update waits
            // for the flag.
            if (flag_appear == "") {
                is_appeared = true;
                Appear(level, is_silent);
            } else {
                Visible = false;
            }

            // Any fixed value other than "left" faces right.
            if (facing != "auto") {
                Sprite.Scale.X = facing == "left" ? -1 : 1;
            }
        }

        public override void Update() {
            base.Update();

            // Checks the flag every frame until it is set; nothing below runs before that.
            if (!is_appeared) {
                if (level.Session.GetFlag(flag_appear)) {
                    is_appeared = true;
                    Visible = true;
                    Appear(level, is_silent);
                } else {
                    return;
                }
            }

            // The copy is replaced when the parent is gone, or when the appear flag was cleared
            // after it appeared.
            if (parent == null || !level.Entities.Contains(parent) || (flag_appear != "" && !level.Session.GetFlag(flag_appear))) {
                // While no player is there (after a death) the copy would find no one either.
                if (level.Tracker.GetEntity<Player>() == null) return;
                is_appeared = false;
                // The copy keeps the map's dx, dy, facing and depth. A parent that has left is not
                // handed on: the copy then takes the current player in Awake, instead of being
                // replaced again every frame.
                level.Add(new BadelineDummyCustom(level.Entities.Contains(parent) ? parent : null, Position, move_behaviour, radius, is_moving, is_silent, flag_appear) { dx = dx, dy = dy, facing = facing, Depth = Depth });
                Vanish();
                return;
            }

            if (is_moving) {

                // Fixed never moves. Both radius styles close 2.1 × DeltaTime of the gap while
                // farther than radius. Any other value trails the parent.
                switch (move_behaviour) {
                    case "Fixed":
                        break;
                    case "Radius":
                    case "AttachedToPlayerOnRadius":
                        var vector_to_parent = parent.Center - Center;

                        if (vector_to_parent.Length() > radius) {
                            Center += 2.1f * Engine.DeltaTime * vector_to_parent;
                        }
                        break;
                    default:
                        // The default style reads the parent as a Player and targets a point dx
                        // behind its facing and dy above it: facing right (1) with 24 and 16 gives
                        // parent.Center + (-24, -16).
                        var desired_pos = parent.Center + new Vector2(-dx * (int)(parent as Player).Facing, -dy);
                        // Unlike the radius styles, this always closes 2.1 × DeltaTime of the gap,
                        // so the copy keeps easing toward the target even when close.
                        Center += 2.1f * Engine.DeltaTime * (desired_pos - Center);
                        break;
                }
            }

            if (facing == "auto") {
                Sprite.Scale.X = parent.Center.X < Center.X ? -1 : 1;
            }
        }
    }
}
