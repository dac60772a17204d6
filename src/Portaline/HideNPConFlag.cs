/*
 * Binds to the Actor nearest its position when the level wakes and toggles that actor's visibility
 * and activity from a session flag, polled every 0.1 s. Without invert the actor is hidden while
 * the flag is set. With invert it starts hidden and is shown only while the flag is set. Changes
 * are applied only when the polled value differs from the previous poll.
 */
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("BelveRel/HideNPConFlag")]
    internal class HideNPConFlag : Entity
    {
        Session session;
        Actor npc;
        string flag;
        bool invert;
        bool is_enabled;

        public HideNPConFlag(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data.Position + offset)
        {
            flag = data.Attr("flag");
            invert = data.Bool("invert", false);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            session = (scene as Level).Session;

            var list = (scene as Level).Entities.FindAll<Actor>();
            if(list.Count == 0)
            {
                RemoveSelf();
                return;
            }
            // Sorts every Actor by distance to this entity and takes the closest; ties keep the
            // tracker's order because OrderBy is stable.
            npc = list.OrderBy((Actor t) => Vector2.Distance(t.Center, Center)).ToArray()[0];

            if (invert)
            {
                npc.Visible = false;
                npc.Active = false;
            }
        }

        public override void Update()
        {
            base.Update();
            if (Scene.OnInterval(0.1f))
            {
                // is_enabled starts false, so while the flag is off the first polls change nothing
                // and the actor keeps its state from Awake.
                bool state = session.GetFlag(flag);
                if(state != is_enabled)
                {
                    // With invert off this gives visible = !flag; with invert on it gives visible
                    // = flag.
                    npc.Visible = !invert ^ state;
                    npc.Active = !invert ^ state;
                }
                is_enabled = state;
            }
        }

        public override void DebugRender(Monocle.Camera camera)
        {
            base.DebugRender(camera);
            if (npc != null)
            {
                // Debug view draws a line to the bound actor.
                Draw.Line(Center, npc.Center, Color.White);
            }
        }
    }
}
