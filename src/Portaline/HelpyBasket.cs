using System.Collections.Generic;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// The goal of the Helpy game: a basket area that catches the HelpyShots falling into it.
    /// Each catch removes the shot and counts toward the HelpyBasket goal; the first catch also
    /// sends "signalSend".
    /// </summary>
    [CustomEntity(new string[]
    {
        "BelveRel/HelpyBasket"
    })]
    internal class HelpyBasket : ISignalSend
    {
        private List<HelpyShot> shots = new List<HelpyShot>();
        private Rectangle rect;
        private int recheck_frames;

        public HelpyBasket(EntityData data, Vector2 offset) : base(data, offset)
        {
            rect = new Rectangle((int)Position.X, (int)Position.Y, data.Width, data.Height);
            recheck_frames = 1;
        }

        /// <summary>
        /// Called after a shot is spawned. A shot added this frame is not in the entity list yet,
        /// so the list is read on this Update and again on the next one.
        /// </summary>
        public void RecheckShots()
        {
            recheck_frames = 2;
        }

        public override void Update()
        {
            base.Update();
            if (recheck_frames > 0)
            {
                shots = level.Entities.FindAll<HelpyShot>();
                recheck_frames--;
            }

            foreach (HelpyShot shot in shots.FindAll(t => t.Scene != null && rect.Contains((int)t.CenterX, (int)t.CenterY)))
            {
                shots.Remove(shot);
                for (int i = 0; i < 6; i++)
                    level.ParticlesFG.Emit(ParticleTypes.Dust, shot.Center, Color.Violet);
                shot.RemoveSelf();
                SoundController.PlaySound(SoundController.MASS_PELLET_EXPLODE);

                if (GameController.GoalType() == GoalEnum.HelpyBasket)
                    GameController.AddGoalCurrent(1f, true);
                Activate();
            }
        }

        public override void Render()
        {
            Draw.HollowRect(rect.X, rect.Y, rect.Width, rect.Height, Color.Violet);
            base.Render();
        }
    }
}
