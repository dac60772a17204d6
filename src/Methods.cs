/*
 * Static helpers for the mod. They include coroutines that lay trails or fade a light on an entity
 * over a timer, builders for sprite animations from numbered textures, and reflection-based debug
 * logging. There is also a small bitmap text renderer with its width measure, plus player checks
 * and controls, and geometry and colour conversions. The helpers keep no state besides one static
 * Random, and each takes the level, player or entity it works on as an argument. DrawText and
 * GetTextLength share per-character widths, so DrawTextOnPlayer can centre the words it spawns.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using MonoMod.Utils;

namespace Celeste.Mod.BelveRel
{
    class Methods
    {
        public const string GAMEPLAY_PORTAL_PATH = "Evidence02/objects_portal/";
        private static Random rand = new Random() ;

        /// <summary>
        /// Adds one trail snapshot of the entity each frame until timer seconds of frame time have
        /// passed; a timer of zero or less adds none.
        /// </summary>
        public static IEnumerator TrailCoroutine(Entity entity, Color color, float timer)
        {
            while (timer > 0)
            {
                TrailManager.Add(entity, color);
                timer -= Engine.DeltaTime;
                yield return null;
            }
        }

        public static IEnumerator TrailGradientCoroutine(Entity entity, Color color1, Color color2, float timer)
        {
            float timer_max = timer;
            while (timer > 0)
            {
                // The weight timer/timer_max runs from 1 down toward 0, and GetColorBetween gives
                // its second argument that weight, so the trail starts at color1 and shifts toward
                // color2.
                TrailManager.Add(entity, GetColorBetween(color2, color1, timer/timer_max));
                timer -= Engine.DeltaTime;
                yield return null;
            }
        }

        public static IEnumerator LightCoroutine(Entity entity, Color color, float timer, int startRadius = 32, int endRadius=64)
        {
            VertexLight light = new VertexLight(color, 1f, startRadius, endRadius);
            entity.Add(light);
            float timer_max = timer;
            while (timer > 0)
            {
                // Both radii shrink linearly with the remaining time; for example, with timer 1
                // and startRadius 32 the start radius is 16 after half a second.
                light.StartRadius = startRadius*timer/timer_max;
                light.EndRadius = endRadius*timer/timer_max;
                timer -= Engine.DeltaTime;
                yield return null;
            }
        }


        public static Monocle.Sprite.Animation CreateAnimation(string path, int min, int max, float delay, string animGoto = "")
        {
            Monocle.Sprite.Animation animation = new()
            {
                Delay = delay,
                Frames = CreateTextureArray(path, min, max),
            };
            // An empty animGoto leaves Goto unset; otherwise Goto holds that single animation name
            // with weight 1.
            if (animGoto != "")
            {
                animation.Goto = new Chooser<string>().Add(animGoto, 1f);
            }
            return animation;
        }

        public static Monocle.MTexture[] CreateTextureArray(string path, int min, int max)
        {
            // min and max are inclusive frame numbers appended as two digits: path "a/idle", min 3
            // and max 5 give idle03, idle04 and idle05. A max of min - 1 gives an empty array, and
            // any lower max gives a negative length, which array creation rejects.
            int end_point = max-min+1;
            Monocle.MTexture[] frames = new Monocle.MTexture[end_point];
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i] = GFX.Game[path + (min+i).ToString("00")];
            }
            return frames;
        }

        public static void DebugLogSprite(Monocle.Sprite sprite)
        {
            foreach (string name in sprite.Animations.Keys)
            {
                // Logs each animation's frame count and delay, then each of its Goto choices with
                // its weight.
                CustomLogger.Log("DebugLogSprite", $"[Sprite animations] {name} ---- " +
                    $"frames:{sprite.Animations[name].Frames.Length}" + 
                    $"delay:{sprite.Animations[name].Delay}");
                if (sprite.Animations[name].Goto != null)
                {
                    foreach (Chooser<string>.Choice goto_choice in sprite.Animations[name].Goto.Choices)
                    {
                        CustomLogger.Log("DebugLogSprite", $"[Sprite animations, {name}] -------- " +
                            $"choise:{goto_choice.Value}" + 
                            $"weight:{goto_choice.Weight}");
                    }
                }
            }
        }
        public static void DebugLogPublicFields(Type type, object obj)
        {
            // Type.GetFields() with no flags lists public instance and static fields; for a static
            // field, GetValue ignores the obj argument.
            foreach (FieldInfo field in type.GetFields())
            {
                FieldInfo lookup = type.GetField(field.Name, 
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                CustomLogger.Log($"{type} -- FieldInfo", $"type={field.FieldType};  Name={field.Name};   value={lookup.GetValue(obj)};");
            }
        }

        public static void DebugLogHiddenFields(Type type, object obj)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // Only non-public instance fields are listed, so obj must be an instance of type for
            // GetValue to read them.
            foreach (FieldInfo field in type.GetFields(flags))
            {
                FieldInfo lookup = type.GetField(field.Name, 
                    BindingFlags.NonPublic | BindingFlags.Instance);
                CustomLogger.Log($"{type} -- FieldInfo", $"type={field.FieldType};  Name={field.Name};   value={lookup.GetValue(obj)};");
            }
        }

        public static void DebugLogEntityData(EntityData data, string label)
        {
            CustomLogger.Log("-- EntityData", label);
            foreach (string key in data.Values.Keys)
            {
                // Prints each value's runtime type next to its key.
                CustomLogger.Log("Values", $"type={data.Values[key].GetType()};  {key}={data.Values[key]}");
            }
        }

        public static void DrawText(Vector2 pos, string text, Color color)
        {
            // Upper-casing first means only upper-case glyph names are needed. Each character
            // draws the texture floaty_points/idle plus a glyph name and a suffix, then advances
            // pos.X by its width.
            text = text.ToUpper();
            for (int i = 0; i < text.Length; i++)
            {
                string txt = text[i].ToString();
                int x = 4;
                // The suffix is "01" when the character does not parse as a digit and "1" when it
                // does.
                bool is_num = ! int.TryParse(text[i].ToString(), out _);
                switch(text[i])
                {
                    case '!':
                        txt = "EXCL";
                        x = 3;
                        break;
                    case '?':
                        txt = "QUO";
                        break;
                    case '(':
                        txt = "BRCL";
                        x = 4;
                        break;
                    case ')':
                        txt = "BRCR";
                        x = 4;
                        break;
                    case '-':
                        txt = "DASH";
                        break;
                    case '=':
                        txt = "EQUAL";
                        break;
                    case '.':
                        txt = "PNT";
                        break;
                    case ',':
                        txt = "COM";
                        break;
                    case '*':
                        txt = "MULT";
                        break;
                    case '\'':
                        txt = "QUOTE";
                        break;
                    // A space draws nothing but advances 6, as wide as M or W.
                    case ' ':
                        txt = "";
                        x = 6;
                        break;
                    case 'I':
                        x = 2;
                        break;
                    case 'L':
                        x = 3;
                        break;
                    case 'M':
                    case 'W':
                        x = 6;
                        break;
                }
                if (txt != "")
                {
                    // Glyphs are drawn from their top-left corner at pos, with no scaling.
                    GFX.Game["Evidence02/objects_mitaro/floaty_points/idle" + txt + (is_num?"01":"1")].Draw(pos, Vector2.Zero, color);
                }
                pos.X += x;
            }
        }
        public static int GetTextLength(string text)
        {
            // Must keep the same per-character widths as DrawText, since DrawTextOnPlayer centres
            // text by this length; for example, "HI!" gives 4 + 2 + 3 = 9.
            text = text.ToUpper();
            int result = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int x = 4;
                switch(text[i])
                {
                    case '!':
                    case 'L':
                        x = 3;
                        break;
                    case 'I':
                        x = 2;
                        break;
                    case 'M':
                    case 'W':
                    case ' ':
                        x = 6;
                        break;
                }
                result += x;
            }
            return result;
        }

        public static void DrawTextOnPlayer(Player player, string text, Color color, int dy = 16)
        {
            if (player != null)
            {
                // Integer division rounds half the width toward zero, and dy lifts the text above
                // the player's centre; "HI!" with dy 16 gives an offset of (-4, -16).
                Vector2 point = player.Center + new Vector2(-GetTextLength(text) / 2, -dy);
                player.SceneAs<Level>().Add(new FloatyWordsEntity(point, text, color));
            }
        }

        public static bool isAreaCompleted(Level level)
        {
            return isAreaCompleted(level.Session);
        }
        public static bool isAreaCompleted(Session session)
        {
            // Cheat mode counts every area as completed; otherwise the completion flag for the
            // session's area and mode is read from save data.
            return SaveData.Instance.CheatMode || SaveData.Instance.Areas_Safe[session.Area.ID].Modes[(int)session.Area.Mode].Completed;
        }

        public static bool PlayerHasGolden(Level level)
        {  
            if (level==null) return false;
            Player player = level.Tracker.GetEntity<Player>();
            return (player != null)?PlayerHasGolden(player):false;
        }
        public static bool PlayerHasGolden(Player player)
        {
            foreach (Follower item in player.Leader.Followers)
            {
                // Only a golden berry that is not winged counts.
                if (item.Entity is Strawberry && (item.Entity as Strawberry).Golden && !(item.Entity as Strawberry).Winged)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool PlayerCanMove(Player player)
        {
            // False for a null player and while the state machine is in state 11, 14 or 15.
            return player!=null && player.StateMachine.State != 11 && player.StateMachine.State != 14 && player.StateMachine.State != 15;
        }
        public static bool PlayerDieWithChecks(Player player, Vector2 v)
        {
            // Players already dead are skipped, so Die is not called on them again; the return
            // value tells whether Die was called.
            if (player!=null && !player.Dead)
            {
                player.Die(v, false, true);
                return true;
            }
            return false;
        }
        public static bool PlayerDieFromPoint(Player player, Vector2 death_position)
        {
            if (player != null && !player.Dead)
            {
                // The death direction points from death_position toward the player's centre.
                player.Die(Vector2.Normalize(player.Center-death_position), false, true);
                return true;
            }
            return false;
        }

        public static void PlayerLock(Player player, bool value = true)
        {
            if (player == null) return;
            if (value)
            {
                // State is set before Locked is turned on, and Locked is cleared before State goes
                // back to 0, because a locked Monocle StateMachine ignores state changes; swapping
                // either pair would leave the player in the wrong state.
                player.StateMachine.State = 11;
                player.StateMachine.Locked = true;
                player.ForceCameraUpdate = true;
            } else
            {
                player.StateMachine.Locked = false;
                player.StateMachine.State = 0;
                player.ForceCameraUpdate = false;
            }
        }


        public static bool isKeyCollected(Level level, int key_id)
        {
            // A key counts as collected when its ID appears either among the session's keys or in
            // DoNotLoad.
            return level.Session.Keys.Count(t => t.ID == key_id) > 0 || level.Session.DoNotLoad.Count(t => t.ID == key_id) > 0;
        }

        public static void MakeCutsceneUnskippable(Level level)
        {
            level.InCutscene = false;
            level.CancelCutscene();
        }

        /// <summary>
        /// The CSharp setting (no prediction) uses this class's own unseeded Random instead of the shared
        /// Calc.Random.
        /// </summary>
        public static Random GetRandomizer()
        {
            return BelveRelModule.Settings.Randomizer == RandomizerEnum.CSharp ? rand : Calc.Random;
        }
        public static Vector2 GetMousePoint(Level level)
        {
            Vector2 mouse = MInput.Mouse.Position;
            // Screen pixels are divided by 6 times the zoom and then offset by the camera: mouse
            // (600, 300), zoom 1 and camera at (100, 50) give (200, 100).
            return new Vector2(level.Camera.X + mouse.X / (6*level.Camera.Zoom), level.Camera.Y + mouse.Y / (6*level.Camera.Zoom));
        }

        public static Vector2 PositionToMouseCoords(Level level, Vector2 position)
        {
            // Maps a level position to mouse coordinates by scaling its offset from the camera's
            // top-left by the zoom and by 1080 over the camera's height.
            return 1080 / (level.Camera.Bottom-level.Camera.Top) * level.Camera.Zoom * 
                (position - new Vector2(level.Camera.X, level.Camera.Y));
        }
        public static float DistanceToLine(Vector2 lineA, Vector2 lineB, Vector2 point)
        {
            // Heron's formula gives the triangle's area from its three sides, and the distance to
            // the infinite line through lineA and lineB is twice that area over the base a. The
            // two line points must differ, since a is the divisor. Example: line (0,0)-(4,0) and
            // point (0,3) give a=4, b=3, c=5, p=6, area 6, distance 3.
            float a = Vector2.Distance(lineA, lineB);
            float b = Vector2.Distance(lineA, point);
            float c = Vector2.Distance(lineB, point);
            float p = (a + b + c) / 2;
            return 2*(float)Math.Sqrt(p * (p - a) * (p - b) * (p - c)) / a;
        }

        public static Vector2 RectangleDirection(Rectangle rect, Vector2 point)
        {
            Vector2 output = Vector2.Zero;
            float x = point.X - rect.Center.X;
            float y = point.Y - rect.Center.Y;
            // Offsets are compared relative to width and height, giving the side the point lies
            // toward as a unit axis vector. Example: a 20x10 rect centred at the origin and point
            // (8, 6) compare 0.4 against 0.6, giving (0, 1). Ties pick the Y axis, and a point at
            // the centre gives zero.
            if (Math.Abs(x / rect.Width) > Math.Abs(y / rect.Height))
            {
                output.X = Math.Sign(x);
            } else
            {
                output.Y = Math.Sign(y);
            }
            return output;
        }

        public static float NormalizeAngle(float angle)
        {
            while (angle < -Math.PI) angle += (float)Math.PI * 2;
            while (angle > Math.PI) angle -= (float)Math.PI * 2;
            return angle;
        }

        public static Color GetColorBetween(Color colorFrom, Color colorTo, float alphaTo)
        {
            // alphaTo 1 gives colorTo and 0 gives colorFrom. Channels are truncated to int, and
            // the result is opaque.
            return new Color((int)(colorTo.R * alphaTo + colorFrom.R * (1-alphaTo)), (int)(colorTo.G * alphaTo + colorFrom.G * (1-alphaTo)), (int)(colorTo.B * alphaTo + colorFrom.B * (1-alphaTo)));
        }

        public static Color GetColorFromString(string color)
        {
            // Named colours are matched first, case-sensitively, and some differ from the XNA
            // colour of the same name: "Blue" gives RoyalBlue, "DeepBlue" gives Blue and "Green"
            // gives ForestGreen.
            switch(color)
            {
                case "Red": return Color.Red;
                case "Pink": return Color.Pink;
                case "Orange": return Color.Orange;
                case "OrangeRed": return Color.OrangeRed;
                case "Violet": return Color.Violet;
                case "DarkViolet": return Color.DarkViolet;
                case "Blue": return Color.RoyalBlue;
                case "DeepBlue": return Color.Blue;
                case "Green": return Color.ForestGreen;
                case "DarkGreen": return Color.DarkGreen;
                case "Yellow": return Color.Yellow;
                case "Purple": return Color.DarkViolet;
                case "White": return Color.White;
                case "Black": return Color.Black;
                case "Gray": return Color.Gray;
            }
            // Anything else is read as a six-digit RRGGBB hex code, with letters in either case;
            // any other length or a non-hex character gives Black. For example, "1A80ff" gives
            // (26, 128, 255).
            if (color.Length != 6)
            {
                return Color.Black;
            }
            int a, b, c;
            a = b = c = 0;
            for (int i = 0; i < color.Length; i++)
            {
                char letter = char.ToUpper(color[i]);
                int value = 0;
                if (letter >= '0' && letter <= '9')
                {
                    value = letter - '0';
                } else if (letter >= 'A' && letter <= 'F')
                {
                    value = 10 + letter - 'A';
                } else
                {
                    return Color.Black;
                }
                switch(i)
                {
                    case 0:
                        a += 16*value;
                        break;
                    case 1:
                        a += value;
                        break;
                    case 2:
                        b += 16*value;
                        break;
                    case 3:
                        b += value;
                        break;
                    case 4:
                        c += 16*value;
                        break;
                    case 5:
                        c += value;
                        break;
                }
            }
            return new Color(a, b, c);
        }

        /// <summary>
        /// Maps a hue in degrees to a fully saturated colour. For example, 90 gives second = 127,
        /// so (128, 255, 0). A negative hue wraps into 0-360 first, so -90 gives 270.
        /// </summary>
        public static Color GetColorHSV(float value)
        {
            // Adding 360 before the second modulo handles negative input, since % keeps the sign
            // of the dividend.
            value = (value % 360 + 360) % 360;
            int r, g, b;
            r = g = b = 0;
            // second rises from 0 to 254 across each 60-degree sector, and integer division picks
            // the sector; 200 degrees is sector 3 with second 85, giving (0, 170, 255).
            int second = (int)(255 * (value%60) / 60);
            switch((int)value/60)
            {
                case 0:
                    r = 255;
                    g = second;
                    break;
                case 1:
                    r = 255-second;
                    g = 255;
                    break;
                case 2:
                    g = 255;
                    b = second;
                    break;
                case 3:
                    g = 255-second;
                    b = 255;
                    break;
                case 4:
                    b = 255;
                    r = second;
                    break;
                case 5:
                    b = 255-second;
                    r = 255;
                    break;
            }
            return new Color(r, g, b);
        }

        public static Color GetColorFromBullet(BulletTypeEnum type)
        {
            // Each bullet type maps to its colour family; any type not listed returns Black.
            switch(type)
            {
                case BulletTypeEnum.Red:
                case BulletTypeEnum.ArrowRed:
                case BulletTypeEnum.StarRed:
                case BulletTypeEnum.StarSmallRed:
                case BulletTypeEnum.HeartRed:
                case BulletTypeEnum.PointerRed:
                    return Color.Red;
                case BulletTypeEnum.Violet:
                case BulletTypeEnum.ArrowViolet:
                case BulletTypeEnum.StarViolet:
                case BulletTypeEnum.StarSmallViolet:
                case BulletTypeEnum.HeartViolet:
                case BulletTypeEnum.PointerViolet:
                    return Color.DarkViolet;
                case BulletTypeEnum.Blue:
                case BulletTypeEnum.ArrowBlue:
                case BulletTypeEnum.StarLightBlue:
                case BulletTypeEnum.StarBlue:
                case BulletTypeEnum.StarSmallLightBlue:
                case BulletTypeEnum.StarSmallBlue:
                case BulletTypeEnum.StarBigBlue:
                case BulletTypeEnum.HeartLightBlue:
                case BulletTypeEnum.HeartBlue:
                case BulletTypeEnum.PointerBlue:
                case BulletTypeEnum.DoubleBlue:
                    return Color.RoyalBlue;
                case BulletTypeEnum.Yellow:
                case BulletTypeEnum.ArrowYellow:
                case BulletTypeEnum.StarYellow:
                case BulletTypeEnum.StarSmallYellow:
                case BulletTypeEnum.HeartYellow:
                    return Color.Yellow;
                case BulletTypeEnum.Green:
                case BulletTypeEnum.ArrowGreen:
                case BulletTypeEnum.StarGreen:
                case BulletTypeEnum.StarSmallGreen:
                case BulletTypeEnum.StarBigGreen:
                case BulletTypeEnum.HeartGreen:
                case BulletTypeEnum.PointerGreen:
                    return Color.ForestGreen;
                case BulletTypeEnum.StarOrange:
                case BulletTypeEnum.StarSmallOrange:
                case BulletTypeEnum.StarBigOrange:
                case BulletTypeEnum.HeartOrange:
                    return Color.OrangeRed;
                case BulletTypeEnum.White:
                case BulletTypeEnum.StarWhite:
                case BulletTypeEnum.StarSmallWhite:
                case BulletTypeEnum.HeartWhite:
                case BulletTypeEnum.DoubleWhite:
                case BulletTypeEnum.DoubleTWhite:
                    return Color.White;
            } 
            return Color.Black;
        }
    }
}
