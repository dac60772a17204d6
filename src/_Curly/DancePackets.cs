/*
 * Builds the timed event list for one dance. LoadFloweringNight appends fixed cues for lighting,
 * camera, background, projectors and the finish, then calls LoadTextboxes for three runs of
 * dialogue boxes, then expands a table of move strings into paired Curly and Gold move events
 * through GetMove. Every event carries a time in seconds, and events are appended by kind rather
 * than by time, so the list is not in time order.
 */
using Celeste;
using Celeste.Mod.CollabUtils2.Entities;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel._Curly
{
    internal class DancePackets
    {
        /// <summary>
        /// Appends to the caller's list without clearing it, so calling it twice duplicates every
        /// event.
        /// </summary>
        public static void LoadFloweringNight(List<CurlyDanceEvent> list_events)
        {
            //Initial disco
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.CurlyChaotic, 0f));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.CameraLocked, 0f));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.CameraLeft, 0f));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.StartMusic, 2.424f));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.CurlyChaotic, 7.95f, false));

            //Flash

            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.Flashbang, 23.9f));
            // The added parameter is a six-digit hex colour string; the first flash passes none.
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.Flashbang, 87.9f, add_param: "84F0FF"));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.Flashbang, 151.9f, add_param: "FFC4FB"));

            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.EnableAll, 24f));
            // Same kind as the line before but with false as the third argument, so 24 and 66.666
            // bracket one span.
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.EnableAll, 66.666f, false));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.EnableAll, 88f));

            // Parameters are strings even when numeric; this one packs two values joined by an
            // underscore.
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.BackgroundSpeed, 88f, add_param: "60_48"));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.BackgroundSpeed, 152f, add_param: "240_80"));

            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.DiscoBallRotateSpeed, 88f, add_param: "2.1"));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.DiscoBallRotateSpeed, 152f, add_param: "9"));

            //Projectors
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.Projector, 24f, add_param: "1"));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.Projector, 66.666f, false, "1"));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.Projector, 88f, add_param: "1"));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.Projector, 152f, false, "1"));
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.Projector, 152f, add_param: "2"));

            //Foreground
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.Foreground, 152.3f));

            //Bit chaotic
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.CurlyChaotic, 173f));

            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.CameraLocked, 177.5f, false));

            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.Finish, 178.666f));

            // One bar of the move section lasts 2.666 s. Curly fills the first half and Gold the
            // second.
            float bar_time = 2.666f;
            float half_bar_time = 1.333f;
            float camera_left_offset = 0.16f;
            float camera_right_offset = 0.28f;

            // Each box lasts 2.666 s, so four boxes from 2.666 end with the disable at 13.33, just
            // before the moves start at 13.333.
            LoadTextboxes(list_events, "C00,G01,C02,G03", 2.666f, true);
            LoadTextboxes(list_events, "C10,C11,C12,C13", 77.333f);
            LoadTextboxes(list_events, "C20,C21", 173.333f, true);

            //Dance moves: Curly leads, Gold answers half a bar later
            string[] list_moves = new string[]
            {
                "D", "U", "L", "R", "UL--D-D-", "UR--DDD-", "UL--D-D-", "U---U---", "UD--UD--", "DU--DU--",
                "RL--RL--", "U-UUU---", "U-U-L-U-", "D-D-R-D-", "R-R-U-R-", "L-L-D-L-", "U-U---U-", "D-D---D-",
                "L-L---L-", "R-R---R-", "U", "L", "R", "D", "U", "D", "L", "R", "LR-LR-L-", "RL-RL-R-",
                "UD-UD-U-", "DU-DU-D-", "DR-DL-R-", "UR-UL-R-", "LUUURUUU", "LDDDRDDD", "U--UD-D-", "D--DU-U-",
                "L--LR-R-", "R--RL-L-", "U-D-L-R-", "D-U-R-L-", "L-U-R-D-", "D-R-U-L-", "UD-DU-LR", "UUDDLLRR",
                "DU-UD-RL", "DDUURRLL", "UDL-UDR-", "UDLLUDRR", "UU-UU-DD", "DD-DD-UU", "UDUDUDUD", "LRLRLRLR",
                "UDUDLRLR", "RLRLUDUD", "ULDRULDR", "URDLURDL", "ULDRULDR", "URDLURDL"
            };

            // Each string in the table takes exactly one bar, so the strings play back to back
            // from here.
            float curr_time = 13.333f;
            foreach (string moves in list_moves)
            {
                // Camera cue leads Curly's first step by 0.16 s, e.g. 13.173 for the first string.
                list_events.Add(new CurlyDanceEvent(DanceEventsEnum.CameraLeft, curr_time - camera_left_offset));
                for (int i = 0; i < moves.Length; i++)
                {
                    DanceEventsEnum ev = GetMove(moves[i], true);
                    if (ev != DanceEventsEnum.Nothing)
                    {
                        // Each character is one step of 1/6 s, so an eight-character string fills
                        // 8/6 = 1.333 s, one half bar. Any character other than U, D, L or R, such
                        // as '-', adds nothing and leaves a rest.
                        list_events.Add(new CurlyDanceEvent(ev, curr_time + i / 6f));
                    }
                }
                // Advances to Gold's half. For the first string this gives 14.666.
                curr_time += half_bar_time;

                // Camera turns to Gold 0.28 s before that half, e.g. 14.386.
                list_events.Add(new CurlyDanceEvent(DanceEventsEnum.CameraRight, curr_time - camera_right_offset));
                for (int i = 0; i < moves.Length; i++)
                {
                    DanceEventsEnum ev = GetMove(moves[i], false);
                    if (ev != DanceEventsEnum.Nothing)
                    {
                        // Gold repeats the same pattern 0.1 s late within the half, so the first
                        // Gold step is at 14.766.
                        list_events.Add(new CurlyDanceEvent(ev, curr_time + i / 6f + 0.1f));
                    }
                }
                // Finishes the bar, so the next string starts at 15.999.
                curr_time += bar_time - half_bar_time;
            }
        }

        /// <summary>
        /// Maps a direction letter to the Curly or Gold move; anything else maps to Nothing.
        /// </summary>
        private static DanceEventsEnum GetMove(char move, bool curly)
        {
            switch (move)
            {
                case 'U':
                    return curly ? DanceEventsEnum.MoveCU : DanceEventsEnum.MoveGU;
                case 'D':
                    return curly ? DanceEventsEnum.MoveCD : DanceEventsEnum.MoveGD;
                case 'L':
                    return curly ? DanceEventsEnum.MoveCL : DanceEventsEnum.MoveGL;
                case 'R':
                    return curly ? DanceEventsEnum.MoveCR : DanceEventsEnum.MoveGR;
                default:
                    return DanceEventsEnum.Nothing;
            }
        }

        /// <summary>
        /// Parses a comma-separated list of box ids, spacing them 2.666 s apart from time_start.
        /// </summary>
        private static void LoadTextboxes(List<CurlyDanceEvent> list_events, string list_tb, float time_start, bool add_camera_events = false)
        {
            float curr_time = time_start;

            foreach (string tb in list_tb.Split(','))
            {
                // Only a leading 'C' selects Curly; any other id, including an empty one, becomes
                // Gold.
                DanceEventsEnum ev = tb.StartsWith("C") ? DanceEventsEnum.TextboxCurly : DanceEventsEnum.TextboxGold;
                DanceEventsEnum ev_camera = tb.StartsWith("C") ? DanceEventsEnum.CameraCurly : DanceEventsEnum.CameraGold;

                // Text comes from the dialog key built by appending the id, cleaned at load time.
                list_events.Add(new CurlyDanceEvent(ev, curr_time, add_param: Dialog.Clean("EVIDENCE02_CURLYBRACEDANCE_DIALOGUE_TEXTBOX_" + tb)));
                if (add_camera_events)
                {
                    // Camera cue leads its box by 0.16 s, the same lead the move section uses for
                    // Curly.
                    list_events.Add(new CurlyDanceEvent(ev_camera, curr_time - 0.16f));
                }
                curr_time +=  2.666f;
            }

            // Closes the run one step after the last box, at time_start plus the box count times
            // 2.666.
            list_events.Add(new CurlyDanceEvent(DanceEventsEnum.TextboxDisable, curr_time));
        }
    }
}
