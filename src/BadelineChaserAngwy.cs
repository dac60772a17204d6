/*
 * A BadelineOldsite that runs one of three named attack coroutines once it starts following the
 * player. The constructor wraps the inherited player collision handler, so touching it does
 * nothing while the session flag "badeline_angwy_protect" is set. Awake writes follow_time into
 * the base class's followBehindTime through DynData and pauses the game state. Update polls the
 * base "following" value; on its first true reading it starts the stored pattern and returns the
 * game state to normal.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using MonoMod.Utils;
using Celeste.Mod.BelveRel.Celestris;

namespace Celeste.Mod.BelveRel
{
    [Tracked(true)]
    class BadelineChaserAngwy : BadelineOldsite
    {
        private Level level;


        Coroutine attack_coroutine;

        DynData<BadelineOldsite> dyn;

        string pattern;
        float follow_time;

        /// <summary>
        /// Becomes true once and stays true; it keeps the pattern from restarting each frame and
        /// tells Removed whether the pause was already lifted.
        /// </summary>
        bool is_following = false;
        public BadelineChaserAngwy(Vector2 position, string pattern, float follow_time) : base(position, 0)
        {
            this.pattern = pattern;
            this.follow_time = follow_time;
            var orig = Get<PlayerCollider>().OnCollide;
            // The original handler is captured before it is replaced, so the wrapper can still
            // call it. The flag is read at each collision, so it can be toggled while the chaser
            // exists.
            Get<PlayerCollider>().OnCollide = (p) => {
                if (!p.SceneAs<Level>().Session.GetFlag("badeline_angwy_protect"))
                {
                    orig(p);
                }
            };
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            level = scene as Level;
            // DynData reaches base class fields by name, and Update reads "following" through this
            // same wrapper, so Update relies on Awake having run first.
            dyn = new DynData<BadelineOldsite>(this);
            dyn.Set("followBehindTime", this.follow_time);
            // The game stays paused until the chaser actually starts following; Update resumes it,
            // or Removed if she leaves before that.
            GameController.SetGameState(GameStateEnum.Paused);
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            if (!is_following) GameController.SetGameState(GameStateEnum.Normal);
        }

        public override void Update()
        {
            base.Update();
            if (!is_following && dyn.Get<bool>("following"))
            {
                is_following = true;
                SetPattern(pattern);
                GameController.SetGameState(GameStateEnum.Normal);
            }
        }

        public void SetPattern(string pattern)
        {
            this.pattern = pattern;
            // Cancelling an unfinished coroutine first keeps two patterns from firing at once when
            // the pattern is switched.
            if (attack_coroutine != null && !attack_coroutine.Finished)
            {
                attack_coroutine.Cancel();
            }
            attack_coroutine = null;
            // Any other name leaves attack_coroutine null, so the chaser stops attacking.
            switch(pattern)
            {
                case "Aim":
                    attack_coroutine = new Coroutine(AttackCoroutineAim(), true);
                    break;
                case "CCBurritoPathwayPhase01":
                    attack_coroutine = new Coroutine(AttackCoroutineCCBurritoPathwayPhase01(), true);
                    break;
                case "CCBurritoPathwayPhase02":
                    attack_coroutine = new Coroutine(AttackCoroutineCCBurritoPathwayPhase02(), true);
                    break;
            }

            if (attack_coroutine != null)
            {
                Add(attack_coroutine);
            }
        }

        private IEnumerator AttackCoroutineAim()
        {
            while (true)
            {
                List<BadelineAim> list_aims = level.Entities.FindAll<BadelineAim>();
                // Aims at each unfixed figure within 40 units that has no aim yet. list_aims is
                // read before the loop, so aims added in this pass do not affect it. Each aim
                // fires a red shot after 0.24 s, with a ttl of 0.5.
                foreach (Celestris.TetrisBlockFigure item in level.Entities.FindAll<Celestris.TetrisBlockFigure>().FindAll(t => !t.isFixed && Vector2.Distance(t.Center, Center) <= 40 && !list_aims.Exists(a => a.GetBlock == t)))
                {
                    Audio.Play("event:/mitaro/th_warning");
                    level.Add(new BadelineAim(this, item, BulletTypeEnum.Red, 0.24f, 0.5f));
                }
                yield return 0.03f;
            }
        }

        private IEnumerator AttackCoroutineCCBurritoPathwayPhase01()
        {
            yield return 0.6f;
            while (true)
            {
                // A volley is five shots 0.1 s apart at speed 240, each aimed at the player's
                // current centre, followed by a 1.5 s pause, so a cycle lasts 2 s. Without a
                // player the shots are skipped, but the waits still run.
                Player player = level.Tracker.GetEntity<Player>();
                for (int i = 0; i < 5; i++)
                {
                    if (player != null)
                    {
                        Audio.Play("event:/mitaro/baddy_shot_standart");
                        level.Add(new BossShot(this.Center, 240*Vector2.Normalize(player.Center - this.Center), BulletTypeEnum.ArrowViolet));
                    }
                    yield return 0.1f;
                }
                yield return 1.5f;
            }
        }

        private IEnumerator AttackCoroutineCCBurritoPathwayPhase02()
        {
            yield return 0.6f;
            while (true)
            {
                Player player = level.Tracker.GetEntity<Player>();
                for (int i = 0; i < 4; i++)
                {
                    // Four bursts, each after a 0.36 s wait, of four shots 0.04 s apart along one
                    // direction taken at the start of the burst.
                    yield return 0.36f;
                    if (player != null)
                    {
                        Audio.Play("event:/mitaro/baddy_shot_standart");
                        Vector2 norm = Vector2.Normalize(player.Center - this.Center);
                        for (int j = 0; j < 4; j++)
                        {
                            level.Add(new BossShot(this.Center, 360*norm, BulletTypeEnum.PointerViolet));
                            yield return 0.04f;
                        }
                    }
                }
                yield return 1f;
                Audio.Play("event:/mitaro/th_warning");
                yield return 0.5f;
                for (int i = 0; i < 2; i++)
                {
                    Audio.Play("event:/mitaro/th_tan00");
                    for (int j = 0; j < 6; j++)
                    {
                        // Two rings of six hearts, 60 degrees apart. The second ring is turned by
                        // 30 degrees and moves faster, at 66 against 42.
                        level.Add(new BossShot(this.Center, Calc.AngleToVector((j * 2*(float)Math.PI/6) + (i * (float)Math.PI/6), 42+24*i), BulletTypeEnum.HeartRed, ""));
                    }
                    yield return 0.1f;
                }
                // With a player present, one full cycle lasts about 4 × (0.36 + 0.16) + 1 + 0.5 +
                // 0.2 + 2.4 = 6.18 s.
                yield return 2.4f;
            }
        }
    }
}
