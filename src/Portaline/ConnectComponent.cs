/*
 * Ties the position of the owning entity to the nearest entity of a chosen kind. When the
 * component is added, it picks the candidate whose centre is closest. From then on it keeps the
 * owner at the same positional offset from that entity on every update, so the owner moves along
 * with it. Render draws a marker, a link line and the offset value.
 */
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.Mod.BelveRel.Portaline.PortalEnumerator;

namespace Celeste.Mod.BelveRel.Portaline
{
    class ConnectComponent : Component
    {
        private Entity parent;
        private Entity entity_connected;

        private Vector2 vec_to_entity;
        private string connectType;

        /// <summary>
        /// The type string chooses the candidates: moving platforms, track platforms or solids. Any
        /// other value, including "Any solid", searches all solids.
        /// </summary>
        public ConnectComponent(string connectType) : base(true, false)
        {
            this.connectType = connectType;
        }

        public override void Added(Entity entity)
        {
            base.Added(entity);

            // The entity is expected to be in a Level at this point, because the search runs
            // through its entity list.
            Level level = entity.SceneAs<Level>();
            Entity[] target;
            switch (connectType)
            {
                case "Moving Platform":
                    target = level.Entities.FindAll<MovingPlatform>().ToArray();
                    break;
                case "Track Platform":
                    target = level.Entities.FindAll<TrackPlatform>().ToArray();
                    break;
                case "Any solid":
                    target = level.Entities.FindAll<Solid>().ToArray();
                    break;
                default:
                    target = level.Entities.FindAll<Solid>().ToArray();
                    break;
            }

            // When there is no candidate, a log line is written and nothing is linked.
            if (target == null || target.Length == 0)
            {
                CustomLogger.Log("Camera -- ConnectComponent", "No bitches?");
                return;
            }

            float minDistance = float.MaxValue;
            foreach (Entity t in target)
            {
                float distance = Vector2.Distance(t.Center, entity.Center);
                // The comparison is strict, so if two candidates are equally close, the first one
                // in the list is kept.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    entity_connected = t;
                }
            }

            // The offset is measured between positions, not centres. For example, an owner at
            // (100,50) linked to a platform at (90,60) keeps (10,−10).
            vec_to_entity = entity.Position - entity_connected.Position;

            parent = entity;
        }

        public override void Update()
        {
            base.Update();

            if (entity_connected != null)
            {
                // Moving the owner every frame means it follows the linked entity even though it
                // is not attached to it.
                parent.Position = entity_connected.Position + vec_to_entity;
            }
        }

        public override void Render()
        {
            base.Render();

            Draw.Circle(parent.Position, 4f, Color.Green, 2f, 1);
            Draw.Line(parent.Position, entity_connected.Position, Color.Green);
            ActiveFont.Draw(vec_to_entity.ToString(), parent.Position, Color.Red);
        }

        public Entity GetEntityconnected => entity_connected;
    }
}
