/*
 * Models a wall-mounted camera holdable that starts attached and can optionally follow the nearest
 * moving platform. It is released with a horizontal push when an active portal opens near it, or
 * when Disconnect is called. The constructor reads the placement options, sets the facing sign,
 * moves the entity down 6 and enters the Attached state. Awake picks the platform and stores the
 * offset to it, which Update reapplies only while the camera is attached. A portal release also
 * records the camera in challenge statistics, a session flag, the statistics UI and the save
 * data's list of IDs.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/Camera")]
    class Camera : IHoldable
    {
        /// <summary>
        /// Horizontal draw scale: 1 keeps the texture as drawn, and -1 mirrors it for a camera not
        /// attached on the left.
        /// </summary>
        private float scale_x;

        private bool is_left;
        private bool is_can_removed;
        private bool is_connected;

        private int id;
        private int index;

        private Entity entity_connected;
        private Vector2 vec_to_entity;


        public Camera(EntityData data, Vector2 offset) : base(data, offset)
        {
            id = data.ID;

            // The stored index is one below the placed value, so the default 0 becomes -1, which
            // CheckCreatedPortal uses to skip the UI update.
            index = data.Int("statisticIndex", 0) - 1;

            // Left-attached only when both "left" and "attachLeft" are true; a missing key counts
            // as true.
            is_left = data.Bool("left", true) && data.Bool("attachLeft", true);
            is_can_removed = data.Bool("canDetached", true);
            is_connected = data.Bool("connectedToMovingPlatform", false);

            scale_x = is_left ? 1 : -1;

            // The entity sits 6 lower than placed, and Render draws at -6, so the picture stays
            // where it was placed while the hitboxes follow the new position.
            Y += 6;

            Collider = CreateCollider();

            SetState(HoldableState.Attached);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);

            if(is_connected)
            {
                // If connection is requested and the level has no MovingPlatform, the camera
                // removes itself rather than stay unconnected.
                var platfoms = (scene as Level).Entities.FindAll<MovingPlatform>().ToArray();

                if(platfoms == null || platfoms.Length == 0)
                {
                    RemoveSelf();
                    return;
                }

                // Nearest platform by center-to-center distance; the strict < keeps the first of
                // equally distant platforms.
                float distance = float.MaxValue;

                foreach(Entity p in platfoms)
                {
                    float d = Vector2.Distance(p.Center, Center);

                    if (d < distance)
                    {
                        distance = d;
                        entity_connected = p;
                    }
                }

                // The offset is captured once, e.g. camera at (100,50) and platform at (80,40)
                // give (20,10), which Update adds to the platform's position.
                vec_to_entity = Position - entity_connected.Position;
            }
        }

        public override void Update()
        {
            base.Update();

            if(is_connected && entity_connected != null)
            {
                // After release the camera stops tracking the platform and keeps whatever motion
                // the holdable state gives it.
                if (state != HoldableState.Attached)
                    return;

                Position = entity_connected.Position + vec_to_entity;
                Visible = entity_connected.Visible;
            }
        }

        public override void Render()
        {
            // While attached the picture is drawn at the position; once released it is shifted 4
            // px right for left cameras or 4 px left otherwise, centered on its origin and
            // mirrored by scale_x.
            texture.Draw(
                Position + new Vector2(state == HoldableState.Attached ? 0 : is_left ? 4 : -4, -6),
                new Vector2(texture.Width / 2, texture.Height / 2), Color.White * alpha,
                new Vector2(scale_x, 1),
                0);
        }

        public void CheckCreatedPortal(PortalCustom portal)
        {
            // Release needs all four: still attached, detachable, an active portal, and portal
            // center within 12 px of the camera center.
            if (state != HoldableState.Attached || !is_can_removed || !portal.isActive || Vector2.Distance(portal.Center, Center) > 12)
                return;

            SetState(HoldableState.Normal);

            CreateHoldable();
            // Pushes away from the wall: a left camera gets +60 px/s and a 2 px nudge to the
            // right, others -60 and 2 px left, plus 1 px down.
            Speed = new Vector2(60 * (is_left ? 1 : -1), 0);
            X += 2 * Math.Sign(Speed.X);
            Y += 1;

            // Both the new portal and its pair ignore the camera for 0.2, not just the one that
            // triggered the release.
            portal.IgnoreEntity(this, 0.2f);
            portal.GetOtherPortal.IgnoreEntity(this, 0.2f);

            PortalStatisticController.ChallengesAddValue(level.Session, "CountCameras", 1);
           
            // Flag name pads the index to four digits; e.g. index 3 gives
            // "belverelAttachCamera0003".
            level.Session.SetFlag("belverelAttachCamera" + index.ToString("0000"), true);

            if (index >= 0 && PortalStatisticUI.Instance != null)
                    PortalStatisticUI.Instance.DetachCamera(index);

            // The Contains check keeps each camera ID in the save list at most once, even if a
            // camera is released again after a reload.
            if (!BelveRelModule.Instance.SaveData.PortalAttachedCamerasID.Contains(id))
                BelveRelModule.Instance.SaveData.PortalAttachedCamerasID.Add(id);
        }

        /// <summary>
        /// Same release motion as a portal release, but with no portal, distance or canDetached
        /// check, and with nothing recorded.
        /// </summary>
        public void Disconnect()
        {
            if (state != HoldableState.Attached)
                return;

            SetState(HoldableState.Normal);

            CreateHoldable();
            Speed = new Vector2(60 * (is_left ? 1 : -1), 0);
            X += 2 * Math.Sign(Speed.X);
            Y += 1;
        }

        private IEnumerator CameraDialogueCoroutine(string dialogue)
        {
            Player player = level.Tracker.GetEntity<Player>();
            yield return 0.5f;

            Methods.PlayerLock(player, true);
            yield return Textbox.Say(dialogue);
            Methods.PlayerLock(player, false);
        }

        protected override Collider CreateCollider()
        {
            // An 8×9 box whose left edge is at -8 for left cameras (spanning -8..0) or -2
            // otherwise (spanning -2..6), top at -8.
            return 
                new Hitbox(8, 9, -5 + (is_left ? -3 : 3), -8);
        }

        protected override Collider CreateHoldableCollider()
        {
            return 
                new Hitbox(8, 9, -5 + (is_left ? -3 : 3), -8);
        }

        protected override MTexture CreateTexture(EntityData data)
        {
            // Any "color" value other than "Dark" or "Pink", including a missing one, uses the
            // idle texture.
            string texturePath = "idle00";

            switch(data.Attr("color", ""))
            {
                case "Dark":
                    texturePath = "dark00";
                    break;

                case "Pink":
                    texturePath = "pink00";
                    break;
            }

            return GFX.Game["Evidence02/objects_portal/camera/" + texturePath];
        }
    }

}
