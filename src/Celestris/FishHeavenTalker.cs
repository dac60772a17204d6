/*
 * Runs a room minigame started and stopped by talking to FishHeavenTalker. Starting it locks the
 * player, hides the background tiles, turns off other talkers and camera offset triggers, and
 * scatters puffers, boosters and bumpers at random free spots. FishHeavenUI then hooks
 * Puffer.Explode to count each explosion in this scene as a point and drains points while the
 * player is on the ground or grabbing. Reaching the goal records completion and reveals a key.
 * Talking again removes the spawned entities and undoes each change; the file also holds a rainbow
 * pixel outline component and a cutscene that introduces a figure generator.
 */
using Celeste.Mod.BelveRel.Portaline;
using Celeste.Mod.Entities;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Celestris
{
    /// <summary>
    /// Reads the spawn counts for each kind and the score goal from map data; each talk alternates
    /// between the create and destroy coroutines.
    /// </summary>
    [CustomEntity(new string[]
    {
        "BelveRel/FishHeavenTalker",
    })]
    class FishHeavenTalker : Entity
    {
        private Player player;
        // Holds every entity spawned by CreateEntity plus the bumper placed over entity_hide, so
        // FishDestroyCoroutine can remove them and FindComfyPlace can keep new bumpers, boosters
        // and feathers apart.
        private List<Entity> list_entities_created;

        // Looked up only on the first activation and then reused; it is shifted 1000 px right
        // during the game and shifted back when the game stops.
        private Entity entity_hide;

        private TalkComponentCustom talk_component;
        private FishHeavenUI ui;
        private Rectangle rect;

        // Captured when scoring starts so the destroy coroutine can restore the previous music.
        private string music_saved;

        // Flipped in the talk callback as soon as a coroutine is added, not when that coroutine
        // finishes.
        private bool is_active;

        private int count_fishes;
        private int count_boosters_green;
        private int count_boosters_red;
        private int count_bumpers;
        private int goal;

        public FishHeavenTalker(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            this.count_fishes = data.Int("fishes");
            this.count_boosters_red = data.Int("boostersRed");
            this.count_boosters_green = data.Int("boostersGreen");
            this.count_bumpers = data.Int("bumpers");
            this.goal = data.Int("goal");

            list_entities_created = new List<Entity>();
            Add(GFX.SpriteBank.Create("CC_Celestris_TalkerUFish"));
            Add(GFX.SpriteBank.Create("BelveRel_TeleportDSpecial"));
        }
        public override void Added(Scene scene)
        {
            base.Added(scene);

            // The talk area is 12x32 px centred on Left and Top; for example Left 100 and Top 200
            // give x 94..106 and y 184..216.
            this.rect = new Rectangle((int)Left - 6, (int)Top - 16, 12, 32);

            Add(talk_component = new TalkComponentCustom(
                rect,
                new Vector2((int)base.Left, (int)base.Top - 12),
                "Evidence02/objects_portal/talk_component/highlightIdle",
                "Evidence02/objects_portal/talk_component/highlightIdleBlack",
                false,
                onTalk:
                delegate (Player player)
                {
                    // The first talk starts the game and the next one stops it, and so on.
                    if(is_active == false)
                    {
                        Add(new Coroutine(FishCreateCoroutine()));
                        is_active = true;
                    }
                    else
                    {
                        Add(new Coroutine(FishDestroyCoroutine()));
                        is_active = false;
                    }
                }
                ));
            // The prompt reads "GO!" while idle; the create coroutine changes it to "STOP" and the
            // destroy coroutine changes it back.
            talk_component.SetText("GO!");
            talk_component.SetPlayerCheck(true);

            (scene as Level).Add(ui = new FishHeavenUI(this, goal));

            (scene as Level).Session.SetFlag("BelveRel_Celestris_HeartBackgroundB00", false);

            // Draws the animated pixel outline around the talker.
            Add(new TalkerGradientComponent());
        }
        public override void Awake(Scene scene)
        {
            base.Awake(scene);

            // Looked up once; both coroutines and FindComfyPlace use this reference.
            player = (scene as Level).Tracker.GetEntity<Player>();
            if(player != null)
            {
                // Keeps the talker's Depth at least one above the player's, which in Monocle draws
                // it behind the player.
                if(this.Depth < player.Depth + 1)
                {
                    this.Depth = player.Depth + 1;
                }
            }
            (scene as Level).Session.SetFlag("Celestris_FishHeavenActivate", false);
        }

        // Clears the activation flag so it does not stay set in the session once the talker leaves
        // the scene.
        public override void Removed(Scene scene)
        {
            base.Removed(scene);

            (scene as Level).Session.SetFlag("Celestris_FishHeavenActivate", false);
        }

        // Locks the player, plays the intro dialogue on the first run only, hides and disables
        // room features, spawns everything, then starts scoring and unlocks the player.
        private IEnumerator FishCreateCoroutine()
        {
            Level level = player.SceneAs<Level>();
            Methods.PlayerLock(player, true);

            // The flag is set near the end of this coroutine, so both the intro and outro
            // dialogues play only once per session.
            bool dialogue_shown = level.Session.GetFlag("BelveRel_FishHeavenTalkerDialogue");

            if (!dialogue_shown)
            {
                yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_MOONBERRY_DIALOGUE00");
            }

            yield return 0.1f;
            level.Session.SetFlag("BelveRel_Celestris_HeartBackgroundB00", true);
            // Each step from here to the spawning (camera offset triggers, background tiles,
            // teleport talkers, birds, entity_hide) is undone in FishDestroyCoroutine.
            foreach (CameraOffsetTrigger entity in level.Entities.FindAll<CameraOffsetTrigger>())
            {
                entity.Active = false;
            }
            BackgroundTiles bgTiles = level.Entities.FindFirst<BackgroundTiles>();
            if (bgTiles != null)
            {
                bgTiles.Visible = false;
            }

            foreach (TeleportTalker entity in level.Entities.FindAll<TeleportTalker>())
            {
                entity.Activate(false);
            }
            foreach (HallOfFameBird entity in level.Entities.FindAll<HallOfFameBird>())
            {
                entity.Activate(false);
            }

            if (entity_hide == null)
            {
                // Picks the first entity in the level whose centre lies strictly between 42 and 54
                // px below the talker's centre, at any x; a talker centre at y 100 selects an
                // entity with centre y between 142 and 154.
                entity_hide = level.Entities.FirstOrDefault(t => 42f < t.Center.Y - this.Center.Y && t.Center.Y - this.Center.Y < 54f);
            }
            if (entity_hide != null)
            {
                // A bumper takes the hidden entity's place, and the solid platforms are switched
                // on only when such an entity was found.
                Bumper bumper = new Bumper(entity_hide.Center, null);
                list_entities_created.Add(bumper);
                level.Add(bumper);

                foreach (FlagTriggerSolidPlatform platform in level.Entities.FindAll<FlagTriggerSolidPlatform>())
                {
                    platform.Activate(true);
                }

                entity_hide.Position += new Vector2(1000, 0);
            }

            // Puffers may spawn across the full level width in the top 640 px; the others use an
            // area inset 8 px from each side, starting 60 px down and 460 px tall, the same area
            // CreateEntity uses when given null.
            Rectangle rectangle_side = new Rectangle(level.Bounds.X, level.Bounds.Y, level.Bounds.Width, 640);
            Rectangle rectangle_vertical = new Rectangle(level.Bounds.X + 8, level.Bounds.Y + 60, level.Bounds.Width - 16, 460);
            // Builds the spawn order as one character per entity: all puffers first, then red
            // boosters, green boosters and bumpers; 3 puffers, 1 red, 0 green and 2 bumpers give
            // "FFFRPP".
            string queue = new string('F', count_fishes) + new string('R', count_boosters_red) + new string('B', count_boosters_green) + new string('P', count_bumpers);
            for (int i = 0; i < queue.Length; i++)
            {
                CreateEntity(level, queue[i] == 'F' ? rectangle_side : rectangle_vertical, queue[i]);

                // Pauses on indices 0, 10, 20 and so on, so entities appear in bursts of ten; a
                // queue of 25 pauses three times.
                if (i % 10 == 0)
                {
                    Audio.Play("event:/new_content/game/10_farewell/puffer_expand");
                    Distort.Anxiety = 0.25f;
                    yield return 0.06f;
                }
            }
            if (!dialogue_shown)
            {
                yield return 0.24f;
                yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_MOONBERRY_DIALOGUE01");
            }
            level.Session.SetFlag("BelveRel_FishHeavenTalkerDialogue", true);

            // Activate hooks Puffer.Explode, so explosions count only after all spawning and
            // dialogue are done.
            ui.Activate();
            music_saved = Audio.CurrentMusic;
            Audio.SetMusic("event:/celestris/music/TrueLoveFast");

            Methods.PlayerLock(player, false);
            talk_component.SetText("STOP");
        }
        // Stops scoring first, then clears spawned entities in shuffled batches, restores the room
        // and music, and removes exploded puffers after a delay.
        private IEnumerator FishDestroyCoroutine()
        {
            Methods.PlayerLock(player, true);
            // Deactivate runs before the puffers below are exploded, so those explosions add no
            // points.
            ui.Deactivate();
            Level level = player.SceneAs<Level>();
            foreach (FlagTriggerSolidPlatform platform in level.Entities.FindAll<FlagTriggerSolidPlatform>())
            {
                platform.Activate(false);
            }
            
            // Shuffling spreads each removal batch across the room rather than following spawn
            // order.
            Calc.Shuffle(list_entities_created);
            List<Entity> list_entities_remove = new List<Entity>();

            for (int i = 0; i < list_entities_created.Count; i++)
            {
                // Each puffer is moved 48 px past the left or right level edge, shifted vertically
                // by -100 to 99 px, exploded there and kept for delayed removal; other entities
                // are removed at once.
                if (list_entities_created[i] is Puffer)
                {
                    Puffer puffer = list_entities_created[i] as Puffer;
                    Vector2 pos = InteractionController.PufferGetPosition(puffer);
                    
                    bool is_left = Calc.Random.Next(0, 2) == 0;
                    int shift_y = Calc.Random.Next(-100, 100);
                    InteractionController.PufferSetPosition(puffer, new Vector2(is_left ? level.Bounds.Left - 48 : level.Bounds.Right + 48, pos.Y + shift_y));
                    InteractionController.PufferExplode(puffer);
                    list_entities_remove.Add(puffer);
                }
                else
                {
                    list_entities_created[i].RemoveSelf();
                }

                // Plays a sound and pauses on indices 0, 6, 12 and so on.
                if(i % 6 == 0)
                {
                    Audio.Play("event:/new_content/game/10_farewell/puffer_splode");
                    yield return 0.06f;
                }
            }

            Methods.PlayerLock(player, false);
            Audio.SetMusic(music_saved);
            // The list is emptied before the delay, so the exploded puffers stay referenced only
            // through list_entities_remove.
            list_entities_created.Clear();

            talk_component.SetText("GO!");
            level.Session.SetFlag("BelveRel_Celestris_HeartBackgroundB00", false);

            foreach (CameraOffsetTrigger entity in level.Entities.FindAll<CameraOffsetTrigger>())
            {
                entity.Active = true;
            }
            foreach (TeleportTalker entity in level.Entities.FindAll<TeleportTalker>())
            {
                entity.Activate(true);
            }
            foreach (HallOfFameBird entity in level.Entities.FindAll<HallOfFameBird>())
            {
                entity.Activate(true);
            }
            BackgroundTiles bgTiles = level.Entities.FindFirst<BackgroundTiles>();
            if (bgTiles != null)
            {
                bgTiles.Visible = true;
            }
            if (entity_hide != null)
            {
                entity_hide.Position -= new Vector2(1000, 0);
            }

            // The exploded puffers remain in the scene for 4 seconds before removal.
            yield return 4f;
            foreach(Entity entity in list_entities_remove)
            {
                entity.RemoveSelf();
            }

            yield break;
        }

        // A null area falls back to the inset area; 'F' makes a puffer, 'R' a red booster, 'B' a
        // green booster, 'P' a bumper and 'E' a feather, while 'C', 'D' and any other character
        // add nothing.
        public void CreateEntity(Level level, Rectangle? rect, char ch)
        {
            if (rect == null)
            {
                rect = new Rectangle(level.Bounds.X + 8, level.Bounds.Y + 60, level.Bounds.Width - 16, 460);
            }
            Entity entity = null;

            Vector2 position = FindComfyPlace(level, rect.Value);

            switch (ch)
            {
                case 'F': entity = new Puffer(position, true); break;
                case 'R': entity = new Booster(position, true); break;
                case 'B': entity = new Booster(position, false); break;
                case 'P': entity = new Bumper(position, null); break;
                case 'E': entity = new FlyFeather(position, true, false); break;
                case 'C': break;
                case 'D': break;
            }

            if (entity != null)
            {
                list_entities_created.Add(entity);
                level.Add(entity);
            }
        }
        // Tries up to 20 random points in rect, skipping a point if a 4x4 box around it hits a
        // Solid, it lies within 32 px of the player, or it lies within 24 px of an existing
        // bumper, booster or feather. Puffers are not checked. If all 20 fail, the last point
        // tried is returned anyway.
        public Vector2 FindComfyPlace(Level level, Rectangle rect)
        {
            List<Entity> bumpers = list_entities_created.FindAll(t =>
            {
                return t is Bumper || t is Booster || t is FlyFeather;
            });

            Vector2 position;
            int tries = 20;

            float px;
            float py;

            do
            {
                // Random.Next excludes its upper bound, so px runs from rect.Left to rect.Right -
                // 1, and likewise for py.
                px = Calc.Random.Next(rect.Left, rect.Right);
                py = Calc.Random.Next(rect.Top, rect.Bottom);
                position = new Vector2(px, py);

                Rectangle position_rect = new Rectangle((int)px - 2, (int)py - 2, 4, 4);
                if (level.CollideCheck<Solid>(position_rect) || (player != null && Vector2.Distance(player.Center, position) <= 32) || bumpers.Exists(t => Vector2.Distance(t.Center, position) <= 24f))
                {
                    continue;
                }

                break;
            } while (--tries > 0);

            return new Vector2(px, py);
        }
    }
    /// <summary>
    /// HUD entity that keeps the score while the game is active and shows it with the record and
    /// rule indicators.
    /// </summary>
    class FishHeavenUI : Entity
    {
        private Player player;
        private FishHeavenTalker entity_talker;
        private FishHeavenPlayerFlash entity_flash;
        private FishHeavenPointCounter entity_counter;

        /// <summary>
        /// points is the current score, points_max the highest score reached in this activation,
        /// and points_saved the score at the moment the player last began losing points.
        /// </summary>
        private int points;
        private int points_max;
        private int points_saved;
        private int goal;

        private bool is_activated;
        private bool is_collected;

        private bool is_on_ground;
        private bool is_grab;

        private bool is_points_lose;

        private bool was_on_ground;
        private bool was_points_lose;

        public FishHeavenUI(FishHeavenTalker entity_talker, int goal)
        {
            this.entity_talker = entity_talker;
            this.goal = goal;
            this.Tag = (int)Tags.HUD;
        }
        public override void Added(Scene scene)
        {
            base.Added(scene);
            Level level = scene as Level;
            player = level.Tracker.GetEntity<Player>();

            // The flash and counter are created once here and are reused across activations.
            level.Add(entity_flash = new FishHeavenPlayerFlash(player, Color.Red, 0.07f));
            level.Add(entity_counter = new FishHeavenPointCounter(player, Color.Red, 26f));
        }
        public override void Removed(Scene scene)
        {
            // Removes the static Puffer.Explode hook if the UI leaves the scene while still
            // active.
            if (is_activated) Deactivate();
            base.Removed(scene);
        }
        public override void Update()
        {
            base.Update();

            if(is_activated && player != null)
            {
                // Counts as on the ground only when touching ground and not in states 4, 5 or 11;
                // state 1 counts as grabbing.
                is_on_ground = player.OnGround(1) && player.StateMachine.State != 5 && player.StateMachine.State != 4 && player.StateMachine.State != 11;
                is_grab = player.StateMachine.State == 1;

                is_points_lose = is_on_ground || is_grab;

                // Marks the score when losing starts, so the counter shows how much has been lost
                // since then.
                if(is_points_lose && !was_points_lose)
                {
                    points_saved = points;
                }
                // The flash is switched only when the losing state changes, not every frame.
                if (is_points_lose != was_points_lose)
                {
                    entity_flash.Activate(is_points_lose);
                }

                // Landing costs 3 points at once and each 0.1 s interval costs 1 more, clamped at
                // 0; from 10, landing on an interval frame gives 10, 7, 6 and the counter shows 10
                // - 6 = 4.
                if (points > 0 && is_points_lose)
                {
                    if(!was_on_ground && is_on_ground)
                    {
                        points -= 3;
                    }
                    if(Scene.OnInterval(0.1f))
                    {
                        points--;
                    }
                    if(points < 0)
                    {
                        points = 0;
                    }
                    entity_counter.SetPoints(points_saved - points);
                }

                // Stored after the checks so the next frame compares against this frame's values.
                was_points_lose = is_points_lose;
                was_on_ground = is_on_ground;
            }
        }
        public override void Render()
        {
            base.Render();

            if(is_activated)
            {
                // Because of the HUD tag these positions are screen coordinates.
                ActiveFont.Draw(points.ToString() + " / " + goal.ToString(), new Vector2(20, 20), Color.White);

                ActiveFont.Draw("Record: " + BelveRelModule.Instance.SaveData.CelestrisMoonberryRecord.ToString(), new Vector2(20, 20 + 70), Vector2.Zero, new Vector2(0.4f), Color.White);
                ActiveFont.Draw("NO GRABBING", new Vector2(20, 20 + 120), Vector2.Zero, new Vector2(0.6f), is_grab ? Color.Red : Color.White);
                ActiveFont.Draw("NO GROUND", new Vector2(20, 20 + 180), Vector2.Zero, new Vector2(0.6f), is_on_ground ? Color.Red : Color.White);
            }
        }
        public void Activate()
        {
            is_activated = true;
            // The hook is static, so every puffer explosion in the game reaches onPufferExplode
            // while active, which is why the handler checks the scene.
            On.Celeste.Puffer.Explode += onPufferExplode;
        }
        public void Deactivate()
        {
            is_activated = false;
            // Resetting points_max lets the 50 and 120 bonuses fire again on the next run;
            // is_collected is not reset, so the goal reward fires once per UI instance.
            points = 0;
            points_max = 0;

            entity_flash.Activate(false);

            On.Celeste.Puffer.Explode -= onPufferExplode;
        }
        private void onPufferExplode(On.Celeste.Puffer.orig_Explode orig, Puffer self)
        {
            // The original explosion always runs; scoring follows only when active and in this
            // scene.
            orig(self);
            if (!is_activated || self.Scene != this.Scene)
            {
                return;
            }

            Level level = self.SceneAs<Level>();

            points++;
            if (points > points_max)
            {
                points_max = points;
                // points rises by 1 per explosion and points_max follows it, so the maximum always
                // passes exactly 50 and 120, and each bonus fires once per activation.
                if (points_max == 50)
                {
                    Audio.Play("event:/game/06_reflection/feather_reappear");
                    Methods.DrawTextOnPlayer(player, Dialog.Clean("CC_EVIDENCE02_CELESTRIS_MOONBERRY_UPGRADE050"), Color.Yellow);
                    for (int i = 0; i < 2; i++)
                    {
                        entity_talker.CreateEntity(level, null, 'E');
                    }
                }
                if (points_max == 120)
                {
                    Audio.Play("event:/new_content/game/10_farewell/puffer_boop");
                    Methods.DrawTextOnPlayer(player, Dialog.Clean("CC_EVIDENCE02_CELESTRIS_MOONBERRY_UPGRADE120"), Color.Yellow);
                    // Each character of the localized string becomes one CreateEntity call and is
                    // mapped the same way there.
                    string gen120 = Dialog.Get("CC_EVIDENCE02_CELESTRIS_MOONBERRY_GEN120");
                    for (int i = 0; i < gen120.Length; i++)
                    {
                        entity_talker.CreateEntity(level, null, gen120[i]);
                    }
                }
            }
            // The saved record updates as soon as the current score beats it.
            if (points > BelveRelModule.Instance.SaveData.CelestrisMoonberryRecord)
            {
                BelveRelModule.Instance.SaveData.CelestrisMoonberryRecord = points;
            }

            // Moves the puffer to a random point 24 to 47 px away in a random direction, rejecting
            // points whose 6x6 box hits a Solid or that fall outside the level; if all 20 tries
            // fail, tries ends at 0 and the puffer stays where it exploded.
            Vector2 pos = InteractionController.PufferGetPosition(self);
            int tries = 20;

            Vector2 res;
            do
            {
                res = pos + Calc.AngleToVector(Calc.NextAngle(Methods.GetRandomizer()), Methods.GetRandomizer().Next(24, 48));
                Rectangle position_rect = new Rectangle((int)res.X - 3, (int)res.Y - 3, 6, 6);

                if(level.CollideCheck<Solid>(position_rect) == false && level.IsInBounds(res))
                {
                    break;
                }
            }while (--tries > 0);

            if(tries > 0)
            {
                InteractionController.PufferSetPosition(self, res);
            }

            // On first reaching the goal, records completion and moves the key whose ID is 1449
            // onto the player, making it visible, active and collidable.
            if (points >= goal && !is_collected)
            {
                is_collected = true;
                BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Add("CC_Celestris_FishHeaven");

                Player player = level.Tracker.GetEntity<Player>();
                Key key = level.Entities.FindAll<Key>().FirstOrDefault(t => t.ID.ID == 1449);
                if (player != null && key != null)
                {
                    Audio.Play("event:/new_content/game/10_farewell/strawberry_gold_detach");
                    key.Center = player.Center;
                    key.Visible = true;
                    key.Active = true;
                    key.Collidable = true;
                }
            }
        }
    }
    /// <summary>
    /// Draws each listed offset as a 1x1 rectangle at Entity.Position plus the offset minus (16,
    /// 16), so (4, 31) lands at (-12, 15). The colour value for pixel i is hsv - 6 * i, and hsv
    /// grows by 120 per second, so colours shift along the outline over time.
    /// </summary>
    [CustomEntity(new string[]
    {
        "BelveRel/TalkerGradientComponent",
    })]
    class TalkerGradientComponent : Component
    {
        List<Vector2> list_pixels_hsv;

        float hsv;
        public TalkerGradientComponent() : base(true, true)
        {
            list_pixels_hsv = new List<Vector2>()
            {
                new Vector2(4, 31), new Vector2(4, 30), new Vector2(4, 29), new Vector2(4, 28), new Vector2(4, 27), new Vector2(4, 26),
                new Vector2(5, 26), new Vector2(6, 26), new Vector2(7, 26),
                new Vector2(7, 25), new Vector2(7, 24), new Vector2(7, 23),

                new Vector2(8, 23), new Vector2(9, 23), new Vector2(10, 23), new Vector2(11, 23), new Vector2(12, 23), new Vector2(13, 23), new Vector2(13, 23), new Vector2(14, 23), new Vector2(15, 23), new Vector2(16, 23), new Vector2(17, 23), new Vector2(18, 23), new Vector2(19, 23), new Vector2(20, 23), new Vector2(21, 23), new Vector2(22, 23), new Vector2(23, 23), new Vector2(24, 23),

                new Vector2(24, 24), new Vector2(24, 25), new Vector2(24, 26),

                new Vector2(25, 26), new Vector2(26, 26), new Vector2(27, 26),
                new Vector2(27, 27), new Vector2(27, 28), new Vector2(27, 29), new Vector2(27, 30), new Vector2(27, 31),
            };
        }
        public override void Update()
        {
            base.Update();

            hsv += 120 * Engine.DeltaTime;
        }
        public override void Render()
        {
            base.Render();

            for (int i = 0; i < list_pixels_hsv.Count; i++)
            {
                Draw.Rect(this.Entity.Position + list_pixels_hsv[i] + new Vector2(-16, -16), 1, 1, Methods.GetColorHSV(hsv - 6 * i));
            }
        }
    }
    /// <summary>
    /// Cutscene that pauses the game, shows dialogue with arrow flags, creates a figure through the
    /// generator, pans the camera to the top-left of the room and back, then restores control.
    /// </summary>
    class CS_Fusion_C01 : CutsceneEntity
    {
        Player player;
        CelestrisFigureGenerator generator;
        TetrisFigure figure;

        bool is_figure_created = false;

        public CS_Fusion_C01(Player player) : base(true, false)
        {
            this.player = player;
        }

        public override void OnBegin(Level level)
        {
            // The player stays in the dummy state and locked until OnEnd.
            player.StateMachine.State = Player.StDummy;
            player.StateMachine.Locked = true;
            PortalController.SendSignal(level, "c01_start", true);
            generator = level.Entities.FindFirst<CelestrisFigureGenerator>();

            base.Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            GameController.SetGameState(GameStateEnum.Paused);
            CelestrisGridEntity.Instance.ShowBorder(false);
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C01A");
            yield return 0.4f;
            level.Session.SetFlag("CS_Fusion_LemonEducation_ArrowsBottom", true);
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C01B");
            level.Session.SetFlag("CS_Fusion_LemonEducation_ArrowsBottom", false);

            PortalController.SendSignal(level, "c01_gen", true);
            // is_figure_created is set right after this call, so OnEnd knows whether it still has
            // to create a figure.
            generator.CreateFigure(0, 2);
            is_figure_created = true;
            figure = generator.GetCurrentFigure;
            yield return 0.4f;

            // The camera position is saved so it can pan back; BoundsX locking applies only during
            // the top dialogue and is cleared before the return pan.
            Vector2 camera_posold = level.Camera.Position;
            yield return CameraTo(new Vector2(level.Bounds.Left, level.Bounds.Top), 1, Ease.CubeOut);
            level.CameraLockMode = Level.CameraLockModes.BoundsX;

            yield return 0.2f;
            level.Session.SetFlag("CS_Fusion_LemonEducation_ArrowsTop", true);
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C01C");
            level.Session.SetFlag("CS_Fusion_LemonEducation_ArrowsTop", false);
            level.CameraLockMode = Level.CameraLockModes.None;
            yield return CameraTo(camera_posold, 1, Ease.CubeOut);

            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C01D");

            EndCutscene(level);
        }

        public override void OnEnd(Level level)
        {
            // If the coroutine ended before creating the figure, such as on a skip, a figure is
            // created here with arguments (0, 0) instead of (0, 2). The flags, border, game state,
            // camera lock and player state are restored in either case.
            if(!is_figure_created)
            {
                PortalController.SendSignal(level, "c01_gen", true);
                generator.CreateFigure(0, 0);
                figure = generator.GetCurrentFigure;
            }
            level.Session.SetFlag("CS_Fusion_LemonEducation_ArrowsBottom", false);
            level.Session.SetFlag("CS_Fusion_LemonEducation_ArrowsTop", false);

            CelestrisGridEntity.Instance.ShowBorder(true);
            GameController.SetGameState(GameStateEnum.Normal);
            level.CameraLockMode = Level.CameraLockModes.None;
            player.StateMachine.Locked = false;
            player.StateMachine.State = Player.StNormal;
        }
    }
}
