/*
 * Static Arkanoid-mode state: a bonus-drop chance that grows after each miss, the floor blocks
 * destroyed so far, and the mapping from each bonus name to its effect. Initialize has to run
 * before AddFloorBlock, because the block list only exists after Initialize. CheckBonusChance
 * decides whether a drop happens, GetRandomBonusType picks which bonus drops, and ActivateBonus
 * applies the effect when the player collects it. The "Restore" effect rebuilds the recorded floor
 * blocks and clears the list.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Monocle;

using Celeste.Mod.BelveRel.Celestris;


namespace Celeste.Mod.BelveRel
{
    static class ArkanoidController
    {
        /// <summary>
        /// Filled by AddFloorBlock. Only each block's position and size are read back, when
        /// RestoreDestroyedBlocks builds new blocks from them.
        /// </summary>
        private static List<TempleCrackedBlock> list_destroyed_blocks;
        /// <summary>
        /// Every name here matches a case in ActivateBonus and completes the bonus sprite id
        /// "BelveRel_ArkanoidBonus" + name.
        /// </summary>
        private static string[] mass_bonus_types = new string[] { "Beam", "Sight", "Triple", "Restore", "Trace", "Death" };
        /// <summary>
        /// A probability compared against NextDouble, which returns a value in [0, 1).
        /// </summary>
        private static float bonus_chance;
        private static float bonus_change_inc;

        public static void Initialize(float bonus_chance_start, float bonus_change_inc)
        {
            bonus_chance = bonus_chance_start;
            ArkanoidController.bonus_change_inc = bonus_change_inc;

            // The list is created only once and then reused; every call to Initialize empties it.
            if (list_destroyed_blocks == null)
                list_destroyed_blocks = new List<TempleCrackedBlock>();
            list_destroyed_blocks.Clear();
        }

        public static bool CheckBonusChance()
        {
            // Example with a start of 0.1 and an increment of 0.05: a miss raises the chance to
            // 0.15, another miss to 0.2, and a hit then resets it to 0.05. After a hit it falls to
            // the increment, not back to the start value.
            if (Methods.GetRandomizer().NextDouble() <= bonus_chance)
            {
                bonus_chance = bonus_change_inc;
                return true;
            }
            else
            {
                bonus_chance += bonus_change_inc;
                return false;
            }
        }

        public static string GetRandomBonusType()
        {
            // The upper bound of Next is exclusive, so the index runs from 0 to 5 and all six
            // types, including "Death", are equally likely.
            return mass_bonus_types[Methods.GetRandomizer().Next(0, mass_bonus_types.Length)];
        }

        public static void ActivateBonus(Level level, string type)
        {
            switch(type)
            {
                case "Beam":
                    // Vector2.Zero is replaced by the player's position while the beam charges, as
                    // long as a live player exists. The angle 1.5π aims the beam straight up.
                    level.Add(new ArkanoidBeam(Vector2.Zero, 1.5f * MathHelper.Pi, 1.1f, 0.6f));
                    break;
                case "Sight":
                    ArkanoidSight ark_sight = level.Entities.FindFirst<ArkanoidSight>();
                    // An existing sight gets 12 more seconds, so only one sight exists at a time.
                    if (ark_sight != null)
                    {
                        ark_sight.AddLifetime(12);
                    }
                    else
                    {
                        Player player = level.Tracker.GetEntity<Player>();
                        ArkanoidBall active_ball = level.Entities.FindAll<ArkanoidBall>().FirstOrDefault(t => t.isCanDamageFloor);
                        // The new sight gets a 7 s lifetime. It is placed at the player's x and
                        // the level's vertical center. Without a live player it goes to the first
                        // ball that can damage the floor, and without such a ball it goes to the
                        // origin.
                        level.Add(new ArkanoidSight((player != null && !player.Dead)
                            ? new Vector2(player.Center.X, level.Bounds.Center.Y)
                            : (active_ball != null) ? active_ball.Position : Vector2.Zero,
                            7));
                    }
                    break;
                case "Triple":
                    // Only the first ball with isCanDamageFloor set is split. Without such a ball
                    // this bonus has no effect.
                    ArkanoidBall orig_ball = level.Entities.FindAll<ArkanoidBall>().FirstOrDefault(t => t.isCanDamageFloor);
                    if (orig_ball != null)
                    {
                        Vector2 speed = orig_ball.GetSpeed;
                        float ang = Calc.Angle(speed);
                        // Example: a ball moving right at 150 px/s produces two balls at 99 px/s,
                        // headed 120° to either side of it.
                        float spd = 0.66f * speed.Length();

                        level.Add(new ArkanoidBall(orig_ball.Position, Calc.AngleToVector(ang - (2f * MathHelper.Pi / 3), spd), false, 45));
                        level.Add(new ArkanoidBall(orig_ball.Position, Calc.AngleToVector(ang + (2f * MathHelper.Pi / 3), spd), false, 45));
                    }
                    break;
                case "Restore":
                    // The floor is rebuilt first, and then every TetrisFigure has Stop called on
                    // it.
                    RestoreDestroyedBlocks(level);
                    foreach (TetrisFigure fig in level.Entities.FindAll<TetrisFigure>())
                    {
                        fig.Stop();
                    }
                    break;
                case "Trace":
                    foreach (ArkanoidBall ball in level.Entities.FindAll<ArkanoidBall>().FindAll(t => t.isCanDamageFloor))
                    {
                        // Only balls with isCanDamageFloor set get the 18 s trace.
                        ball.SetTraceTime(18);
                    }
                    break;
                case "Death":
                    Methods.PlayerDieWithChecks(level.Tracker.GetEntity<Player>(), Vector2.One);
                    break;
            }
        }

        public static void AddFloorBlock(TempleCrackedBlock block)
        {
            list_destroyed_blocks.Add(block);
        }

        private static void RestoreDestroyedBlocks(Level level)
        {
            foreach (TempleCrackedBlock t in list_destroyed_blocks)
            {
                // New blocks are built from each saved block's position and size under an EntityID
                // with the current level's name and 0. The saved objects themselves are not added
                // back to the level.
                level.Add(new TempleCrackedBlock(new EntityID(level.Session.Level, 0), t.Position, t.Width, t.Height, true));
            }
            // Clearing the list means a block is rebuilt at most once per destruction.
            list_destroyed_blocks.Clear();
        }
    }
}
