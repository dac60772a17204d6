using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Linq;
using System.Reflection;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// Static heart of the portal gun: signal dispatch, direction helpers, where a shot may open a
    /// portal, the blue and red portal pair, and the level hooks the portal mechanics need.
    /// </summary>
    static class PortalController
    {
        /// <summary>
        /// A portal is 16 px long along its wall and its entity 8 px deep in front of the wall.
        /// </summary>
        public const int PORTAL_LENGTH = 16;
        public const int PORTAL_DEPTH = 8;

        private static bool is_loaded;
        private static PortalCustom portal_blue, portal_red;

        public static void Load()
        {
            // Guards against subscribing the hooks twice.
            if (is_loaded)
                return;
            On.Celeste.Level.LoadLevel += onLevelLoad;
            On.Celeste.Player.Update += onPlayerUpdate;
            is_loaded = true;
        }

        public static void Unload()
        {
            On.Celeste.Level.LoadLevel -= onLevelLoad;
            On.Celeste.Player.Update -= onPlayerUpdate;
            portal_blue = portal_red = null;
            is_loaded = false;
        }

        /// <summary>
        /// The aim entity and the portals live in the room, so every room load rebuilds the aim for
        /// the session's weapon. A respawn puts the portal counters back to the values saved with
        /// the respawn point; any other entry saves them as the new respawn values.
        /// </summary>
        private static void onLevelLoad(On.Celeste.Level.orig_LoadLevel orig, Level self, Player.IntroTypes playerIntro, bool isFromLoader)
        {
            orig(self, playerIntro, isFromLoader);
            BelveRelSession session = BelveRelModule.Instance.Session;
            if (session == null)
                return;
            if (playerIntro == Player.IntroTypes.Respawn)
            {
                session.PortalsCountRoom = session.PortalsCountRoomSaved;
                session.PortalsCountTotal = session.PortalsCountTotalSaved;
            }
            else
            {
                session.PortalsCountRoomSaved = session.PortalsCountRoom;
                session.PortalsCountTotalSaved = session.PortalsCountTotal;
            }
            session.MoveThroughPortalsCurrent = 0;

            WeaponController.Load();
            if (BelveRelModule.Instance.SaveData.WeaponLoaded)
                WeaponController.CreateAimEntity(self);
        }

        /// <summary>
        /// While a weapon is set with disableGrabbing (WeaponSetTrigger), the player cannot climb.
        /// </summary>
        private static void onPlayerUpdate(On.Celeste.Player.orig_Update orig, Player self)
        {
            orig(self);
            BelveRelSession session = BelveRelModule.Instance.Session;
            if (session != null && session.mouseActionDisableGrabbing && self.StateMachine.State == Player.StClimb
                && (session.mouseActionL != MouseAction.Nothing || session.mouseActionR != MouseAction.Nothing))
                self.StateMachine.State = Player.StNormal;
        }

        /// <summary>
        /// Finds every entity whose signal component (its GetSignalComponent property) takes the
        /// signal and calls its Activate: Activate(bool) gets is_activate, a parameterless
        /// Activate toggles. A door also opens or closes on its own open/close signal, and a laser
        /// turns off on its deactivate signal; those react only to an activating send.
        /// </summary>
        public static void SendSignal(Level level, string signal, bool is_activate = true)
        {
            bool Matches(string name) => name != null && name != "" && signal.Split(';').Contains(name);
            int count = 0;
            foreach (Entity entity in level.Entities.FindAll<Entity>())
            {
                Type type = entity.GetType();
                if (type.GetProperty("GetSignalComponent")?.GetValue(entity) is SignalGetComponent component && component.isYourSignal(signal))
                {
                    MethodInfo activate_bool = type.GetMethod("Activate", new[] { typeof(bool) });
                    if (activate_bool != null)
                        activate_bool.Invoke(entity, new object[] { is_activate });
                    else
                        type.GetMethod("Activate", Type.EmptyTypes)?.Invoke(entity, null);
                    count++;
                }
                if (!is_activate)
                    continue;
                if (entity is Door door)
                {
                    if (Matches(door.GetSignalOpen)) { door.Open(); count++; }
                    if (Matches(door.GetSignalClose)) { door.Close(); count++; }
                }
                if (entity is FieldLaser laser && Matches(laser.GetSignalDeactivate))
                {
                    laser.DeactivateIfActivated();
                    count++;
                }
            }
            CustomLogger.Log("PortalController", $"signal \"{signal}\" ({(is_activate ? "on" : "off")}) reached {count}");
        }

        /// <summary>
        /// Left, Right, Up or Down (any case); any other text gives a value outside the enum, which
        /// callers' switches skip.
        /// </summary>
        public static DirectionEnum GetDirectionFromString(string direction)
        {
            switch (direction.ToLower())
            {
                case "left": return DirectionEnum.Left;
                case "right": return DirectionEnum.Right;
                case "up": return DirectionEnum.Up;
                case "down": return DirectionEnum.Down;
                default: return (DirectionEnum)(-1);
            }
        }

        public static string GetStringFromDirection(DirectionEnum direction)
        {
            return Enum.IsDefined(typeof(DirectionEnum), direction) ? direction.ToString() : "";
        }

        /// <summary>
        /// The unit vector of a direction, with y pointing down; an unknown direction gives zero.
        /// </summary>
        public static Vector2 GetVectorFromDirection(DirectionEnum direction)
        {
            switch (direction)
            {
                case DirectionEnum.Left: return new Vector2(-1, 0);
                case DirectionEnum.Right: return new Vector2(1, 0);
                case DirectionEnum.Up: return new Vector2(0, -1);
                case DirectionEnum.Down: return new Vector2(0, 1);
                default: return Vector2.Zero;
            }
        }

        public static Vector2 GetVectorFromDirection(string direction)
        {
            return GetVectorFromDirection(GetDirectionFromString(direction));
        }

        /// <summary>
        /// Also takes diagonals: every side named in the text counts, so "UpLeft" or "Left-Up" gives
        /// the normalized (-1, -1). Text naming no side gives zero.
        /// </summary>
        public static Vector2 GetVectorFromDirectionAdvanced(string direction)
        {
            string text = direction.ToLower();
            Vector2 v = Vector2.Zero;
            if (text.Contains("left")) v.X -= 1;
            if (text.Contains("right")) v.X += 1;
            if (text.Contains("up")) v.Y -= 1;
            if (text.Contains("down")) v.Y += 1;
            return v == Vector2.Zero ? v : Vector2.Normalize(v);
        }

        /// <summary>
        /// Map values are the MouseAction names (PortalBlue, PortalRed, Lemon); anything else is
        /// Nothing.
        /// </summary>
        public static MouseAction GetMouseActionFromString(string action)
        {
            return Enum.TryParse(action, true, out MouseAction result) && Enum.IsDefined(typeof(MouseAction), result) ? result : MouseAction.Nothing;
        }

        /// <summary>
        /// Where a shot (or the aim ray) at point has entered solid. is_horizontal tells whether the
        /// X or the Y part of step brought it in, so which face was struck. The portal is centred
        /// on the face at the nearest multiple of 8 along it; it needs 16 px of this solid's face
        /// behind it, free space in front, and no overlap with the other colour's portal. Doors
        /// and glass never take portals. With is_create_portal a fitting spot opens the portal of
        /// that colour at once. Nothing is the callers' "no hit yet" value and is not returned.
        /// </summary>
        public static BulletCollideResult GetBulletCollisionResult(Level level, Solid solid, bool is_horizontal, Vector2 point, Vector2 step,
            bool is_create_portal, bool is_blue, out Vector2 portal_entity_center, out Vector2 portal_center, out DirectionEnum direction)
        {
            // Along the struck axis: walk back to the last pixel of this solid, giving the face.
            int sign = Math.Sign(is_horizontal ? step.X : step.Y);
            int face = (int)Math.Floor(is_horizontal ? point.X : point.Y);
            float along = is_horizontal ? point.Y : point.X;
            Vector2 Pixel(int a, float b) => is_horizontal ? new Vector2(a, b) : new Vector2(b, a);
            // A real hit is at most one 6 px step deep, so 8 pixels bound the walk.
            for (int i = 0; i < 8 && solid.CollidePoint(Pixel(face - sign, along)); i++)
                face -= sign;
            int inside = face;
            if (sign < 0) face += 1;

            direction = is_horizontal ? (sign > 0 ? DirectionEnum.Left : DirectionEnum.Right) : (sign > 0 ? DirectionEnum.Up : DirectionEnum.Down);
            Vector2 normal = GetVectorFromDirection(direction);
            float center = (float)Math.Round(along / 8f) * 8f;
            portal_center = Pixel(face, center);
            portal_entity_center = portal_center + normal * (PORTAL_DEPTH / 2);

            bool is_fit = !(solid is Door) && !(solid is FieldGlass);
            for (int i = -PORTAL_LENGTH / 2; i < PORTAL_LENGTH / 2 && is_fit; i += 4)
                is_fit = solid.CollidePoint(Pixel(inside, center + i)) && solid.CollidePoint(Pixel(inside, center + i + 3));
            Rectangle mouth = PortalCustom.GetRectangle(portal_entity_center, direction);
            if (is_fit && level.CollideCheck<Solid>(mouth))
                is_fit = false;
            PortalCustom other = GetPortal(!is_blue);
            if (is_fit && other != null && other.GetRectangle().Intersects(mouth))
                is_fit = false;

            if (!is_fit)
                return BulletCollideResult.Destroy;
            if (is_create_portal)
                CreatePortal(level, solid, portal_entity_center, direction, is_blue);
            return BulletCollideResult.CreatePortal;
        }

        /// <summary>
        /// Opens the portal of a colour with its entity centred at center, facing direction, on
        /// solid (null for a portal that stands free, as a PortalGenerator's). The old portal of
        /// that colour closes.
        /// </summary>
        public static PortalCustom CreatePortal(Level level, Solid solid, Vector2 center, DirectionEnum direction, bool is_blue)
        {
            GetPortal(is_blue)?.Destroy();
            PortalCustom portal = new PortalCustom(solid, center, direction, is_blue);
            level.Add(portal);
            if (is_blue) portal_blue = portal;
            else portal_red = portal;
            return portal;
        }

        /// <summary>
        /// The open portal of a colour in the current level, or null. A portal added this frame
        /// counts already (its Scene is still null); a closed or removed one never does.
        /// </summary>
        public static PortalCustom GetPortal(bool is_blue)
        {
            PortalCustom portal = is_blue ? portal_blue : portal_red;
            return portal != null && portal.isActive && (portal.Scene == null || portal.Scene == Engine.Scene) ? portal : null;
        }

        /// <summary>
        /// Closes both portals of the pair; with is_play_sound the dissect sound plays when one
        /// was open.
        /// </summary>
        public static void DestroyPlayerPortals(bool is_play_sound)
        {
            bool is_any = false;
            foreach (bool is_blue in new[] { true, false })
            {
                PortalCustom portal = GetPortal(is_blue);
                if (portal == null) continue;
                portal.Destroy(false);
                is_any = true;
            }
            if (is_any && is_play_sound)
                Audio.Play(SoundController.PORTAL_DISSECT);
        }

        /// <summary>
        /// Set by the map (session flag "PortalHallOfFameVisited") once the player has been to the
        /// hall of fame; until then platinum results and some rooms stay hidden.
        /// </summary>
        public static bool isHallOfFameVisited()
        {
            return Engine.Scene is Level level && level.Session.GetFlag("PortalHallOfFameVisited");
        }
    }
}
