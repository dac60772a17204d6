/*
 * Spawns a burst of radiance particles around a chosen anchor when a session flag turns on, with
 * an optional white screen flash and sound. Awake clears the flag. Update then starts
 * CoroutineParticles once the flag is set and no run is in progress. The coroutine finds the
 * anchor, plays the flash and sound, and spawns particles either all at once (Explosion) or spread
 * over time (Wave). It then clears the flag so the burst can fire again, unless oneUse removes the
 * entity. Render draws the flash on the HUD, and Removed and SceneEnd stop a wave sound that is
 * still playing.
 */
using Celeste.Mod.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel._based
{
    [CustomEntity("BelveRel/HKParticleExplosionOnFlag")]
    class HKParticleExplosionOnFlag : Entity
    {
        private Level level;
        private Vector2 center;

        /// <summary>
        /// Set only for the Wave sound, so that sound can be stopped when spawning ends or the
        /// entity leaves.
        /// </summary>
        private EventInstance sound_event;

        private string attach_type;
        private string attach_context;
        private string flag;
        private string type;
        private string sound_wave;
        private string sound_explosion;

        private string texture_particles;
        private int count_particles;
        /// <summary>
        /// Number of particles spawned per step, so the total is particles times intense.
        /// </summary>
        private int intense;
        private int speed_min, speed_max;
        private int distance_min, distance_max;

        private float scale_min, scale_max;
        private float alpha_min, alpha_max;
        private float ttl_min, ttl_max;
        /// <summary>
        /// Opacity of the full-screen white flash. The coroutine raises it to 1 and later lowers it
        /// back to 0.
        /// </summary>
        private float alpha_white_flashbang;

        private bool one_use, is_sound, is_flashbang, is_activated;

        public HKParticleExplosionOnFlag(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            this.attach_type      = data.Attr("location", "Find Entity By Name");
            this.attach_context   = data.Attr("locationContext", "");
            this.type             = data.Attr("explosionType", "Explosion");
            this.flag             = data.Attr("flagActivate", "");
            this.count_particles  = data.Int("particles", 60);
            this.intense          = data.Int("intense", 1);
            this.speed_min        = data.Int("speedMin", 0);
            this.speed_max        = data.Int("speedMax", 0);
            this.distance_min     = data.Int("distanceMin", 0);
            this.distance_max     = data.Int("distanceMax", 0);
            this.scale_min        = data.Float("scaleMin", 0f);
            this.scale_max        = data.Float("scaleMax", 0f);
            this.alpha_min        = data.Float("opacityMin", 0f);
            this.alpha_max        = data.Float("opacityMax", 0f);
            this.ttl_min          = data.Float("ttlMin", 0f);
            this.ttl_max          = data.Float("ttlMax", 0f);
            this.sound_wave       = data.Attr("soundWave", "event:/mitaro/radiance_wave");
            this.sound_explosion  = data.Attr("soundExplosion", "event:/mitaro/radiance_hit");
            this.texture_particles = data.Attr("particleTexture", "Evidence02/objects_hk/particle");

            this.one_use      = data.Bool("oneUse", false);
            this.is_sound     = data.Bool("sound", false);
            this.is_flashbang = data.Bool("flashbang", false);

            // The HUD tag puts Render's flash in screen space so it covers the whole view.
            this.Tag = Tags.HUD;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            this.level = (scene as Level);
            // Clearing the flag on load means a flag left set earlier does not fire a burst at
            // once.
            this.level.Session.SetFlag(this.flag, false);
        }

        public override void Update()
        {
            base.Update();

            // The coroutine itself sets is_activated, so once it has begun, later frames start no
            // second run.
            if (!this.is_activated && this.level.Session.GetFlag(this.flag)) {
                base.Add(new Coroutine(
                    this.CoroutineParticles(), 
                    true
                ));
            }
        }

        private IEnumerator CoroutineParticles()
        {
            this.is_activated = true;

            // An unknown location value leaves center at its previous value, which is zero before
            // the first run.
            switch (this.attach_type)
            {
                // Looks for an exact type-name match first, then for names ending with the
                // context. The match nearest to this entity becomes the anchor, and finding none
                // ends the run.
                case "Find Entity By Name":
                List<Entity> entities = new List<Entity>();
                foreach (var entity in this.level.Entities) {
                    if (entity.GetType().Name == this.attach_context) {
                        entities.Add(entity);
                    }
                }
                if (entities.Count == 0) {
                    foreach (var entity in this.level.Entities) {
                        if (entity.GetType().Name.EndsWith(this.attach_context)) {
                            entities.Add(entity);
                        }
                    }
                }
                if (entities.Count == 0) {
                    yield break;
                }
                var entity0 = entities.OrderBy(t => Vector2.Distance(t.Center, this.Center)).First();
                this.center = entity0.Center;
                break;

                // Matches any entity whose ToString contains the context, then takes the one
                // nearest to this entity.
                case "Find Entity By Context":
                List<Entity> entities2 = new List<Entity>();
                foreach (var entity in this.level.Entities) {
                    if (entity.ToString().Contains(this.attach_context)) {
                        entities2.Add(entity);
                    }
                }
                if (entities2.Count == 0) {
                    yield break;
                }
                var entity2 = entities2.OrderBy(t => Vector2.Distance(t.Center, this.Center)).First();
                this.center = entity2.Center;
                break;

                // The scan skips this entity itself, so the anchor is the centre of the nearest
                // other entity.
                case "Nearest Entity":
                float min_distance = float.MaxValue;
                foreach (var entity in this.level.Entities) 
                {
                    {
                        if (entity != this && Vector2.Distance(entity.Center, this.Center) < min_distance) 
                        {
                            this.center = entity.Center;
                            min_distance = Vector2.Distance(entity.Center, this.Center);
                        }
                    }
                }
                break;

                // Anchors on a living player. With no player, or a dead one, the run ends.
                case "Player":
                Player player = this.level.Tracker.GetEntity<Player>();
                if (player != null && !player.Dead) {
                    this.center = player.Center;
                } else {
                    yield break;
                }
                break;

                case "Current Position":
                this.center = this.Center;
                break;
            }

            if (this.is_flashbang) {
                // Fades the flash in over 0.06 s, about 4 frames at 60 fps, before any sound or
                // particle appears.
                while (this.alpha_white_flashbang < 1f) 
                {
                    this.alpha_white_flashbang += Engine.DeltaTime / 0.06f;    // duration
                    yield return null;
                }
            }

            if (this.is_sound)
            {
                // Explosion plays a one-shot sound. Wave keeps the sound's instance so it can be
                // cut off when spawning ends.
                switch (this.type) 
                {
                    case "Explosion":
                    Audio.Play(this.sound_explosion);
                    break;

                    case "Wave":
                    this.sound_event = Audio.Play(this.sound_wave);
                    break;
                }
            }

            // For Wave, the flash fades out over 0.2 s before the particles appear. For other
            // types it fades out after them.
            if (this.is_flashbang && this.type == "Wave") {
                while (this.alpha_white_flashbang > 0f) 
                {
                    this.alpha_white_flashbang -= Engine.DeltaTime / 0.2f;    // dewhite duration
                    yield return null;
                }
            }

            for (int i = 0; i < this.count_particles; i++) 
            {
                for (int j = 0; j < this.intense; j++) 
                {
                    // Position and velocity share one random angle, so every particle moves
                    // straight outward from the anchor.
                    float angle = Calc.NextAngle(Calc.Random);
                    // Distance and speed are whole numbers from Random.Next, which excludes the
                    // maximum and needs min not to exceed max, while equal values give exactly
                    // that value. Scale, opacity and lifetime are uniform between their own min
                    // and max.
                    this.level.Add(new HKRadianceParticle(
                        this.center + Calc.AngleToVector(
                            angle, 
                            Calc.Random.Next(this.distance_min, this.distance_max)
                        ),
                        Calc.AngleToVector(
                            angle, 
                            Calc.Random.Next(this.speed_min, this.speed_max)
                        ),
                        Color.White,
                        this.scale_min + Calc.NextFloat(Calc.Random, this.scale_max - this.scale_min),
                        this.alpha_min + Calc.NextFloat(Calc.Random, this.alpha_max - this.alpha_min),
                        this.ttl_min + Calc.NextFloat(Calc.Random, this.ttl_max - this.ttl_min),
                        this.texture_particles
                    ));
                }
                // Wave waits 0.02 s after each step, so the default 60 steps take about 1.2 s.
                // Explosion spawns every particle in a single frame.
                if (this.type == "Wave") {
                    yield return 0.02f;
                }
            }

            if (this.is_sound && this.type == "Wave") {
                // Cuts the wave sound off as soon as the last particles are spawned.
                this.sound_event.stop(STOP_MODE.IMMEDIATE);
            }

            if (this.is_flashbang && this.type != "Wave") {
                while (this.alpha_white_flashbang > 0f) 
                {
                    this.alpha_white_flashbang -= Engine.DeltaTime / 0.2f;    // dewhite duration
                    yield return null;
                }
            }

            // Resetting is_activated and the flag lets a later setting of the flag trigger another
            // run.
            this.is_activated = false;
            this.level.Session.SetFlag(this.flag, false);
            if (this.one_use) {
                base.RemoveSelf();
            }
        }

        public override void Render()
        {
            base.Render();
            if (this.alpha_white_flashbang > 0f) {
                // Covers a 1920×1080 HUD area, with 1 px to spare on every side.
                Draw.Rect(-1f, -1f, 1920f + 2f, 1080f + 2f, Color.White * this.alpha_white_flashbang);
            }
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            // Stops a wave sound cut short by removal. The field is null when no wave has played.
            this.sound_event?.stop(STOP_MODE.IMMEDIATE);
        }

        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
            // Does the same when the scene ends while the sound is still playing.
            this.sound_event?.stop(STOP_MODE.IMMEDIATE);
        }
    }
}
