/*
 * Lets the player hop between several fixed bodies: each slot keeps a position, sprite mode and
 * facing, and shows a frozen snapshot of the player while it is empty. Activate builds the slots
 * from the positionList attribute and hides the one the player stands in. Pressing the
 * switch-characters binding runs a coroutine that leaves a snapshot behind, flies the invisible,
 * invincible player to the next active slot and gives it that slot's sprite. player_index links
 * the player to its slot, and Removed and SceneEnd restore invincibility if a flight is cut short.
 * MultiplyPlayerBuffer is an optional meter that refuses switches made too fast.
 */
using HonlyHelper;
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Collections;
using Celeste.Mod.Entities;
using System;
using System.Runtime;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;

namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/MultiplyPlayer")]
    class MultiplyPlayer : Entity
    {

        /// <summary>
        /// State for one slot: where the copy stands, its sprite mode, and whether it can be
        /// switched to (is_active) or is drawn (is_visible).
        /// </summary>
        public class MultiplyPlayerInfo
        {
            private Level level;
            private Player player;
            private CustomSnapshot snapshot;
            private Vector2 pos;
            private Color color_particles;
            private Color color_hair;
            private PlayerSpriteMode mode;
            private bool is_active;
            private bool is_visible;
            private bool is_left;
            private int index;

            public MultiplyPlayerInfo(Level level, Player player, Vector2 pos, bool is_left, PlayerSpriteMode mode, int index)
            {
                this.level = level;
                this.player = player;
                this.pos = pos;
                this.mode = mode;

                this.color_particles = GetColorFromPlayerMode(mode);
                // The hair color depends on the mode: pink-violet for the Soul sprite and red
                // otherwise. The snapshot darkens it halfway.
                this.color_hair = (mode == PlayerSpriteMode.MadelineSoul) ? Color.FromNonPremultiplied(219, 73, 227, 255) : Color.FromNonPremultiplied(172, 50, 50, 255);
                this.is_active = true;
                this.is_visible = true;
                this.is_left = is_left;
                this.index = index;

                // The first snapshot is built from position and facing only; Appear later replaces
                // it with one taken from the live player.
                this.snapshot = new CustomSnapshot(pos, is_left, Methods.GetColorBetween(Color.White, Color.Black, 0.5f), Methods.GetColorBetween(color_hair, Color.Black, 0.5f), mode == PlayerSpriteMode.MadelineSoul ? "characters/player_badeline" : "characters/player");
            }

            public void Appear()
            {
                if (!is_active) return;
                Audio.Play("event:/char/badeline/disappear");
                // Freezes the player's current pose as this slot's image. Inactive slots are never
                // shown again.
                this.snapshot = new CustomSnapshot(player, Methods.GetColorBetween(Color.White, Color.Black, 0.5f), Methods.GetColorBetween(color_hair, Color.Black, 0.5f), mode == PlayerSpriteMode.MadelineSoul ? "characters/player_badeline" : "characters/player");
                this.is_visible = true;
                for (int i = 0; i < 5; i++) level.ParticlesBG.Emit(FinalBoss.P_Burst, player.Center + Calc.AngleToVector(i * 2 * (float)Math.PI / 5, 4f), color_particles);
            }

            public void Disappear()
            {
                Audio.Play("event:/char/badeline/appear");
                this.is_visible = false;
                for (int i = 0; i < 16; i++) level.ParticlesBG.Emit(Player.P_Split, player.Center + Calc.AngleToVector(i * 2 * (float)Math.PI / 16, 9f), color_particles);
            }

            /// <summary>
            /// Inactive slots are skipped by the switch loop in the coroutines, and a visible copy
            /// vanishes with a particle burst.
            /// </summary>
            public void Deactivate()
            {
                this.is_active = false;
                if (is_visible) Disappear();
            }

            public void Finish()
            {
                player.Position = pos;
                // Uses the deferred reset while the player entity is updating, and resets at once
                // otherwise.
                if (player.Active) player.ResetSpriteNextFrame(mode);
                else player.ResetSprite(mode);
                Disappear();
            }

            /// <summary>
            /// Floats a dummy to this slot's position, facing -1 or 1 to match is_left.
            /// </summary>
            public System.Collections.IEnumerator BadelineDummyFlyTo(BadelineDummy dummy)
            {
                yield return dummy.FloatTo(pos, is_left ? -1 : 1);
            }

            public void Render(bool is_show_numbers)
            {
                if (is_visible && player != null)
                {
                    if (snapshot != null) snapshot.Render(player);
                    // The slot number is drawn 40 px above the position at 30% opacity.
                    if (is_show_numbers) Methods.DrawText(pos + new Vector2(0f, -40f), $"{index}", color_particles * 0.3f);
                }
            }

            public Vector2 GetPosition { get => pos; set => pos = value; }
            public bool isActive { get => is_active; }

        }


        /// <summary>
        /// A cooldown bar drawn under the player. Each switch fills it by inc, a switch is refused
        /// while it would go past 1, and it drains once switches stop.
        /// </summary>
        public class MultiplyPlayerBuffer : Entity
        {
            private Player player;

            private int width, height;

            /// <summary>
            /// Fill level from 0 to 1; delay_dec holds off draining for 0.5 s after each fill.
            /// </summary>
            private float value;
            private float inc;
            private float delay_dec;

            public MultiplyPlayerBuffer(float inc = 0.3f)
            {
                 this.width = 24;
                 this.height = 4;
                 this.inc = inc;
            }

            public override void Awake(Scene scene)
            {
                base.Awake(scene);

                Level level = scene as Level;
                this.player = level.Tracker.GetEntity<Player>();
                // A very negative depth draws the bar above almost everything.
                Depth = -9999999;
            }

            public override void Update()
            {
                base.Update();

                if (delay_dec > 0f)
                {
                    delay_dec -= Engine.DeltaTime;
                    return;
                }

                if (value > 0f)
                {
                    // Drains 0.1 per second and clamps at 0.
                    value -= Engine.DeltaTime / 10;
                    if (value < 0f) value = 0f;
                }
            }

            public override void Render()
            {
                if (player != null && value > 0f)
                {

                    float hue;

                    // Green below 0.3, red above 1 - inc, and a linear blend in between. With inc
                    // 0.3, a value of 0.5 gives 120 - 120 × 0.2 / 0.4 = 60, which is yellow.
                    if (value < 0.3) hue = 120f;
                    else if (value > 1f - inc) hue = 0f;
                    else hue = 120f - 120f * (value - 0.3f) / (1f - inc - 0.3f);

                    int sp = 8;

                    // The 24×4 bar is centered horizontally on the player and starts 10 px below
                    // its center. It is drawn as background, fill, then outline.
                    Draw.Rect(player.Center + new Vector2(-width, height) / 2f + new Vector2(0, sp), width, height, Color.Black);
                    Draw.Rect(player.Center + new Vector2(-width, height) / 2f + new Vector2(0, sp), value * width, height, Methods.GetColorHSV(hue));
                    Draw.HollowRect(player.Center + new Vector2(-width, height) / 2f + new Vector2(0, sp), width, height, Color.White);

                }
            }

            public bool TryAddValue()
            {
                // With inc 0.3, switches from empty give 0.3, 0.6 and 0.9, and a fourth switch is
                // refused because 1.2 > 1.
                if (value + inc <= 1f)
                {
                    this.value += inc;
                    this.delay_dec = 0.5f;
                    return true;
                }
                return false;
            }

        }


        private Level level;
        private Player player;

        private MultiplyPlayerBuffer buffer;

        /// <summary>
        /// One entry per slot, filled by Activate. player_index names the slot the player currently
        /// occupies.
        /// </summary>
        private MultiplyPlayerInfo[] mass_players;

        /// <summary>
        /// Entries are separated by ';'. Each entry is "dx,dy,mode,facing" and is read in Activate.
        /// </summary>
        private string code_positions;
        private string activate_on_flag;

        private int count_players;
        private int count_teleports;

        private int player_index;

        private float move_duration;

        private bool is_active;
        private bool is_move_right_now;
        /// <summary>
        /// Invincibility as it was before the current flight, restored when the flight ends or the
        /// entity goes away.
        /// </summary>
        private bool was_invincible;

        private bool is_show_arrow;
        private bool is_show_numbers;

        public MultiplyPlayer(EntityData data, Vector2 offset) : base(data.Position + offset)
        {

            this.count_players = data.Int("countPlayers", 2);
            this.player_index = data.Int("startPlayer", 0);
            this.is_active = data.Bool("active", true);
            this.move_duration = data.Float("moveDuration", 0.36f);
            this.code_positions = data.Attr("positionList", "");
            this.is_show_arrow = data.Bool("showArrow", true);
            this.is_show_numbers = data.Bool("showNumbers", true);
            this.activate_on_flag = data.Attr("activateOnFlag", "");

        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);

            this.level = scene as Level;
            this.player = level.Tracker.GetEntity<Player>();

            // The array starts empty, and entries stay null until Activate runs, either here or
            // later when activateOnFlag is set.
            mass_players = new MultiplyPlayerInfo[count_players];

            if (is_active) Activate();
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            // Invincibility is restored here because a switch coroutine turns it on. If the entity
            // goes away mid-flight, that flag would otherwise stay set.
            if (is_move_right_now) SaveData.Instance.Assists.Invincible = was_invincible;
            // Clears the activation flag so an entity created later starts inactive again until
            // the flag is set.
            if (is_active && activate_on_flag != "") level.Session.SetFlag(activate_on_flag, false);
        }

        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
            // Same restore as in Removed, for a scene that ends mid-flight.
            if (is_move_right_now) SaveData.Instance.Assists.Invincible = was_invincible;
        }

        public void Activate()
        {
            this.is_active = true;

            // Empty entries keep their place and give their copy the default spot. So ";;5,0"
            // makes the third copy use the offsets 5,0.
            var p = code_positions.Split(';');

            // Each slot starts 8 px below the entity position. For example "16,-8,b,l" gives the
            // entity position plus (16, 0), the Soul sprite and left facing.
            for (int i = 0; i < count_players; i++)
            {
                Vector2 pos = Position + new Vector2(0, 8f);

                bool is_normal = true;
                bool is_left = false;

                if (i < p.Length && p[i] != "")
                {
                    float _delta;
                    var param = p[i].Split(',');
                    // Offsets that do not parse are ignored, so the default spot remains on that
                    // axis.
                    if (param.Length > 0 && float.TryParse(param[0], out _delta)) pos.X += _delta;
                    if (param.Length > 1 && float.TryParse(param[1], out _delta)) pos.Y += _delta;
                    // Only the first letter counts, in any case: B picks the Soul sprite, and
                    // anything else keeps the normal one.
                    if (param.Length > 2 && param[2].Length > 0) is_normal = char.ToUpper(param[2][0]) != 'B';
                    if (param.Length > 3 && param[3].Length > 0) is_left = char.ToUpper(param[3][0]) == 'L';
                }

                PlayerSpriteMode mode_delta = is_normal ? PlayerSpriteMode.Madeline : PlayerSpriteMode.MadelineSoul;

                this.mass_players[i] = new MultiplyPlayerInfo(level, player, pos, is_left, mode_delta, i + 1);
            }
            // The player starts in this slot, so its copy is hidden with a puff.
            mass_players[player_index].Disappear();
        }

        public override void Update()
        {
            base.Update();

            // Starts the slots the first frame the flag is seen while the entity is inactive.
            if (!is_active && activate_on_flag != "" && level != null && level.Session != null && level.Session.GetFlag(activate_on_flag)) Activate();

            // A switch needs a living player who can move and no flight in progress, so presses
            // during a flight are ignored.
            if (is_active && BelveRelModule.Settings.SwitchCharacters.Pressed && player != null && !player.Dead && !is_move_right_now && Methods.PlayerCanMove(player))
            {
                if (buffer != null)
                {
                    // With a buffer, a full meter cancels the switch and plays an error sound
                    // instead.
                    if (!buffer.TryAddValue())
                    {
                        Audio.Play("event:/mitaro/error");
                        return;
                    }
                }
                Add(new Coroutine(CoroutineReplacePlayer(move_duration), true));
            }
        }

        /// <summary>
        /// Flies the player to the next active slot. The player is hidden, invincible and held at
        /// zero speed for the whole flight.
        /// </summary>
        private System.Collections.IEnumerator CoroutineReplacePlayer(float delay_default)
        {
            was_invincible = SaveData.Instance.Assists.Invincible;
            SaveData.Instance.Assists.Invincible = true;
            player.Visible = false;
            player.Speed = Vector2.Zero;

            // Appear snapshots the pose before the slot's position is moved to where the player
            // stands, so the copy appears exactly where the player left.
            mass_players[player_index].Appear();
            mass_players[player_index].GetPosition = player.Position;

            this.is_move_right_now = true;


            // Cycles forward and wraps to 0, skipping deactivated slots.
            do
            {
                this.player_index++;
                if (player_index >= count_players) player_index = 0;
            }
            while (!mass_players[player_index].isActive);


            Vector2 destination = mass_players[player_index].GetPosition;

            float distance = Vector2.Distance(destination, player.Position);

            float delay = delay_default;

            // Together these keep the average speed between 150 and 480 px/s. At the 0.36 s
            // default, 24 px lasts 0.16 s, 60 px stays 0.36 s, and 480 px takes 1.0 s. Zero
            // distance skips the flight.
            if (distance / 480f > delay) delay = distance / 480f;
            if (distance / 150f < delay) delay = distance / 150f;

            while (delay > 0f)
            {

                // Moving a share dt/delay of the remaining gap while delay shrinks by dt gives
                // constant speed, since the gap stays proportional to the time left. Finish snaps
                // to the exact spot in case the last frame overshoots.
                player.Position += (destination - player.Position) * Engine.DeltaTime / delay;
                player.Speed = Vector2.Zero;
                Color color = GetColorFromPlayerMode(player.Sprite.Mode);

                for (int i = 0; i < 2; i++) level.ParticlesBG.Emit(ParticleTypes.Dust, player.Center + Calc.AngleToVector(i * 2 * (float)Math.PI / 2, 2f), color);

                // Harmful shots within 60 px are sent straight away from the player at speed 360.
                foreach (BasedShot shot in level.Entities.FindAll<BasedShot>().FindAll(t => t.isCanDamagePlayer && Vector2.Distance(player.Center, t.Center) <= 60f))
                {
                    shot.Reflect(360 * Vector2.Normalize(shot.Center - player.Center), 0f);
                }
                


                delay -= Engine.DeltaTime;
                yield return null;
            }
            
            // Places the player on the slot, gives it that slot's sprite mode and hides that
            // slot's copy.
            mass_players[player_index].Finish();

            this.is_move_right_now = false;

            this.count_teleports++;

            player.Visible = true;
            // A small upward push as the player reappears.
            player.Speed = new Vector2(0f, -90f);

            SaveData.Instance.Assists.Invincible = was_invincible;

        }

        /// <summary>
        /// Same flight as CoroutineReplacePlayer, but the player is also locked for its duration
        /// and count_teleports is left unchanged.
        /// </summary>
        private System.Collections.IEnumerator CoroutineReplacePlayer_NotDebug(float delay_default)
        {
            was_invincible = SaveData.Instance.Assists.Invincible;
            SaveData.Instance.Assists.Invincible = true;
            player.Visible = false;
            player.Speed = Vector2.Zero;

            Methods.PlayerLock(player, true);

            mass_players[player_index].Appear();
            mass_players[player_index].GetPosition = player.Position;

            this.is_move_right_now = true;

            do
            {
                this.player_index++;
                if (player_index >= count_players) player_index = 0;
            }
            while (!mass_players[player_index].isActive);


            Vector2 destination = mass_players[player_index].GetPosition;

            float distance = Vector2.Distance(destination, player.Position);

            float delay = delay_default;

            if (distance / 480f > delay) delay = distance / 480f;
            if (distance / 150f < delay) delay = distance / 150f;

            while (delay > 0f)
            {

                player.Position += (destination - player.Position) * Engine.DeltaTime / delay;
                player.Speed = Vector2.Zero;
                Color color = GetColorFromPlayerMode(player.Sprite.Mode);

                for (int i = 0; i < 2; i++) level.ParticlesBG.Emit(ParticleTypes.Dust, player.Center + Calc.AngleToVector(i * 2 * (float)Math.PI / 2, 2f), color);

                foreach (BasedShot shot in level.Entities.FindAll<BasedShot>().FindAll(t => t.isCanDamagePlayer && Vector2.Distance(player.Center, t.Center) <= 60f))
                {
                    shot.Reflect(360 * Vector2.Normalize(shot.Center - player.Center), 0f);
                }               

                delay -= Engine.DeltaTime;
                yield return null;
            }

            mass_players[player_index].Finish();

            this.is_move_right_now = false;

            player.Visible = true;
            
            // Unlocked before the upward push is applied.
            Methods.PlayerLock(player, false);
            
            player.Speed = new Vector2(0f, -90f);

            SaveData.Instance.Assists.Invincible = was_invincible;

        }

        public override void Render()
        {
            if (is_active)
            {
                base.Render();

                // Draws every slot, including hidden ones, which skip themselves.
                foreach (MultiplyPlayerInfo p in mass_players) p.Render(is_show_numbers);


                if (is_show_numbers && player != null)
                {
                    // Slots are shown numbered from 1, so the player's label is player_index + 1.
                    int a = player_index + 1;
                    Methods.DrawText(player.Position + new Vector2(0f, -40f), a.ToString(), GetColorFromPlayerMode(player.Sprite.Mode) * 0.3f);
                }

                if (is_show_arrow && player != null)
                {
                    MTexture arrow = GFX.Gui["Evidence02/celestris/multiplyNextPlayerAim"];
                    // The arrow points at the next slot by index with wraparound, drawn 8 px from
                    // the player's center at half opacity.
                    int next = (player_index + 1 < count_players) ? player_index + 1 : 0;
                    float angle = Calc.Angle(mass_players[next].GetPosition - player.Position);
                    arrow.Draw(player.Center + Calc.AngleToVector(angle, 8f), new Vector2(arrow.Width / 2, arrow.Height / 2), GetColorFromPlayerMode(player.Sprite.Mode) * 0.5f, 1f, angle);
                }
                

            }
        }
        /// <summary>
        /// Orange for the normal sprite, and violet for every other mode.
        /// </summary>
        private static Color GetColorFromPlayerMode(PlayerSpriteMode mode)
        {
            return (mode == PlayerSpriteMode.Madeline) ? Color.Orange : Color.Violet;
        }

        public MultiplyPlayerInfo GetInfo(int index) => mass_players[index];
        public int GetCountTeleports => count_teleports;
        public bool isActive => is_active;
    }
}
