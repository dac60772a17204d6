/*
 * Runs a scoreboard panel that first spells out its text letter by letter, then blinks a live
 * value underneath. Update steps a small state machine: state 0 reveals the six-slot text using
 * the chosen spin effect, state 1 pauses half a second, state 2 blinks the value blink_count times
 * and then moves on, leaving it shown. Nothing runs until the panel is active, either from the
 * start when its SignalGetComponent reports empty or later through Activate. Render draws the
 * frame, the revealed letters and the spinning one, blank slots for the lower row, and, while
 * visible, the value chosen by tag. That value comes from GameController or the module's session
 * and save data.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Portaline;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BelveRel.Celestris
{
    [CustomEntity("BelveRel/CelestrisMatrixPanel")]
    class CelestrisMatrixPanel : Entity
    {
        SignalGetComponent signal;
        Color color_background, color_border, color_digits, color_text;
        string type, text, tag;
        int w, h;
        /// <summary>
        /// False at the start whenever a signal is configured; Activate turns it on.
        /// </summary>
        bool is_active;
        /// <summary>
        /// Toggled in state 2; it is true again when blinking ends, so the value stays shown for
        /// good.
        /// </summary>
        bool is_goal_visible;
        #region Spinning
        /// <summary>
        /// Alphabet steps through MASS_LETTERS_POSSIBLE until the target letter is reached, Random
        /// shows six random glyphs per letter, and Immediately reveals one letter per period.
        /// </summary>
        string spin_type;
        float state_timer, spin_period, blink_period;
        /// <summary>
        /// state 0 spells, 1 pauses, 2 blinks; from 3 on Update changes nothing. count_letters is
        /// how many text letters are fully revealed.
        /// </summary>
        int state, blink_count, count_letters;
        const string MASS_LETTERS_POSSIBLE = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-";
        char current_letter;
        int current_letter_id, state_counter, spin_counter;
        #endregion
        public CelestrisMatrixPanel(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            w = data.Width;
            h = data.Height;
            color_background = Methods.GetColorFromString(data.Attr("colorBackground", "404040"));
            color_border = Methods.GetColorFromString(data.Attr("colorBorder", "DarkGreen"));
            color_digits = Methods.GetColorFromString(data.Attr("colorDigits", "004F26"));
            color_text = Methods.GetColorFromString(data.Attr("colorText", "00FF21"));
            spin_type = data.Attr("spinType", "Alphabet");
            spin_period = data.Float("spinPeriod", 0.06f);
            blink_count = data.Int("blinkCount", 3);
            blink_period = data.Float("blinkPeriod", 0.3f);
            type = data.Attr("rowType", "oneRow");
            // Padded to six characters so short text lines up on the right; uppercase to match the
            // letter textures.
            text = data.Attr("text", "").PadLeft(6, ' ').ToUpper();
            tag = data.Attr("tag", "Goal");
            current_letter = ' ';
            current_letter_id = -1;
            signal = new SignalGetComponent(data);
            // With no signal data the panel starts at once.
            is_active = signal.isEmpty;
            Depth = data.Int("depth", 0);
        }
        public override void Update()
        {
            base.Update();
            if (!is_active) return;
            switch (state)
            {
                case 0:
                    state_timer += Engine.DeltaTime;
                    if (state_timer >= spin_period)
                    {
                        state_timer = 0;
                        switch (spin_type)
                        {
                            case "Alphabet":
                                // Pre-increment starts at index 0, as the id is -1 at the start
                                // and after GotoNextLetter. A target letter outside the set would
                                // step past the end of the string.
                                current_letter = MASS_LETTERS_POSSIBLE[(++current_letter_id)];
                                // Space slots (padding) end on the first step, one period per
                                // space. Other slots keep spinning until the shown glyph equals
                                // the target, so a letter near the set's end takes up to 37
                                // periods.
                                if (text[count_letters] != ' ' && current_letter != text[count_letters]) break;
                                GotoNextLetter();
                                return;
                            case "Random":
                                current_letter = MASS_LETTERS_POSSIBLE[Methods.GetRandomizer().Next(0, MASS_LETTERS_POSSIBLE.Length)];
                                // Random spin shows six glyphs per letter.
                                if (++spin_counter < 6) break;
                                GotoNextLetter();
                                return;
                            case "Immediately":
                                // One spin period per slot, spaces included.
                                GotoNextLetter();
                                return;
                        }
                    }
                    break;
                case 1:
                    state_timer += Engine.DeltaTime;
                    if (state_timer >= 0.5f)
                    {
                        state_timer = 0;
                        state++;
                    }
                    break;
                case 2:
                    state_timer += Engine.DeltaTime;
                    if (state_timer >= blink_period)
                    {
                        state_timer = 0;
                        is_goal_visible = !is_goal_visible;
                        if (is_goal_visible)
                        {
                            // Counted only when turning visible, so with blink_count 3 the value
                            // appears three times and the last one stays.
                            if (++state_counter >= blink_count)
                            {
                                state_counter = 0;
                                state++;
                            }
                        }
                    }
                    break;
            }
        }
        private void GotoNextLetter()
        {
            // After the last slot the state moves on to the pause, and no reset of the spin state
            // is needed.
            if (++count_letters >= text.Length)
            {
                state++;
                return;
            }
            switch (spin_type)
            {
                case "Alphabet":
                    current_letter_id = -1;
                    current_letter = ' ';
                    break;
                case "Random":
                    spin_counter = 0;
                    // A glyph is shown straight away so the next slot never starts blank.
                    current_letter = MASS_LETTERS_POSSIBLE[Methods.GetRandomizer().Next(0, MASS_LETTERS_POSSIBLE.Length)];
                    break;
                case "Immediately":
                    current_letter = ' ';
                    break;
            }
        }
        public override void Render()
        {
            base.Render();
            Draw.Rect(Left, Top, w, h, color_background);
            Draw.HollowRect(Left + 0, Top + 0, w, h, Color.Black);
            Draw.HollowRect(Left + 1, Top + 1, w - 2, h - 2, color_border);
            Draw.HollowRect(Left + 2, Top + 2, w - 4, h - 4, Color.Black);
            for (int a = 0; a < 6; a++)
                GFX.Game["Evidence02/objects_mitaro/matrix_panel/backNumber"].Draw(Position + new Vector2(3 + 7 * a, 3), Vector2.Zero, color_digits);
            // Revealed letters come straight from text; spaces draw nothing but leave their
            // background slot.
            for (int a = 0; a < count_letters; a++)
            {
                if (text[a] != ' ')
                    GFX.Game["Evidence02/objects_mitaro/matrix_panel/letter" + text[a]].Draw(Position + new Vector2(3 + 7 * a, 3), Vector2.Zero, color_text);
            }
            // The spinning glyph goes in the next slot, and is hidden when that slot is a space or
            // before the first spin.
            if (current_letter != ' ' && count_letters < text.Length && text[count_letters] != ' ')
            {
                GFX.Game["Evidence02/objects_mitaro/matrix_panel/letter" + current_letter].Draw(Position + new Vector2(3 + 7 * count_letters, 3), Vector2.Zero, color_text);
            }
            // oneRow has six 7-pixel slots in a single lower row at y 16; twoRows has two rows (y
            // 16 and 27) of seven narrower 6-pixel slots.
            switch (type)
            {
                case "oneRow":
                    for (int a = 0; a < 6; a++)
                        GFX.Game["Evidence02/objects_mitaro/matrix_panel/backNumber"].Draw(Position + new Vector2(3 + 7 * a, 16), Vector2.Zero, color_digits);
                    break;
                case "twoRows":
                    for (int a = 0; a < 7; a++)
                    {
                        GFX.Game["Evidence02/objects_mitaro/matrix_panel/backNum"].Draw(Position + new Vector2(3 + 6 * a, 16), Vector2.Zero, color_digits);
                        GFX.Game["Evidence02/objects_mitaro/matrix_panel/backNum"].Draw(Position + new Vector2(3 + 6 * a, 27), Vector2.Zero, color_digits);
                    }
                    break;
            }
            if (is_goal_visible)
            {
                bool onerow = type == "oneRow";
                int cur = 0, cmp = 0;
                string cur_s = "", cmp_s = "";
                switch (tag)
                {
                    case "Goal":
                        cur = (int)GameController.GetGoalCurrent();
                        cmp = (int)GameController.GetGoalFinish();
                        if (onerow)
                        {
                            // One row holds both values, for example 3 of 10 becomes "3/10",
                            // padded to "  3/10".
                            cur_s = cur + "/" + cmp;
                            break;
                        }
                        else
                        {
                            cur_s = cur.ToString();
                            cmp_s = cmp.ToString();
                            break;
                        }
                    case "Points":
                        cur_s = BelveRelModule.Instance.Session.CelestrisCurrentPoints.ToString();
                        // The comparison value is only filled for twoRows, where it goes on the
                        // second row.
                        if (!onerow) cmp_s = GameController.GetLevelRecordPoints(SceneAs<Level>().Session.Level).ToString();
                        break;
                    case "Score":
                        cur_s = BelveRelModule.Instance.Session.CelestrisCurrentScore.ToString();
                        if (!onerow) cmp_s = BelveRelModule.Instance.SaveData.CelestrisScoreRecord.ToString();
                        break;
                    case "Lines":
                        cur_s = BelveRelModule.Instance.Session.CelestrisCurrentLines.ToString();
                        if (!onerow) cmp_s = GameController.GetLevelRecordLines(SceneAs<Level>().Session.Level).ToString();
                        break;
                    case "Time":
                        cur_s = GameController.GetTimeAsString();
                        if (!onerow) cmp_s = GameController.GetLevelRecordTime(SceneAs<Level>().Session.Level).ToStringAlternative("0.0");
                        break;
                    case "TimeLimit":
                        // Only the current value; the second row stays blank.
                        cur_s = GameController.GetTimeLimit();
                        break;
                }
                // PadLeft only pads and never cuts, so longer values run past the drawn slots.
                cur_s = cur_s.PadLeft(onerow ? 6 : 7, ' ');
                cmp_s = cmp_s.PadLeft(onerow ? 6 : 7, ' ');
                switch (type)
                {
                    case "oneRow":
                        {
                            for (int a = 0; a < cur_s.Length; a++)
                            {
                                if (cur_s[a] != ' ')
                                    GFX.Game["Evidence02/objects_mitaro/matrix_panel/" + GetFilename(cur_s[a])].Draw(Position + new Vector2(3 + 7 * a, 16), Vector2.Zero, color_text);
                            }
                        }
                        break;
                    case "twoRows":
                        {
                            for (int a = 0; a < cur_s.Length; a++)
                            {
                                if (cur_s[a] != ' ')
                                    GFX.Game["Evidence02/objects_mitaro/matrix_panel/num0" + cur_s[a]].Draw(Position + new Vector2(3 + 6 * a, 16), Vector2.Zero, color_text);
                            }
                            for (int a = 0; a < cmp_s.Length; a++)
                            {
                                if (cmp_s[a] != ' ')
                                    GFX.Game["Evidence02/objects_mitaro/matrix_panel/num0" + cmp_s[a]].Draw(Position + new Vector2(3 + 6 * a, 27), Vector2.Zero, color_text);
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Maps a one-row character to its texture name: digits to number0 plus the digit, '/' to
        /// signDASH, '.' to signPNT, and anything else to letter plus the character.
        /// </summary>
        string GetFilename(char ch)
        {
            switch (ch)
            {
                case '0': case '1': case '2': case '3': case '4':
                case '5': case '6': case '7': case '8': case '9':
                    return "number0" + ch;
                case '/': return "signDASH";
                case '.': return "signPNT";
                default: return "letter" + ch;
            }
        }
        public void Activate()
        {
            is_active = true;
        }
        public SignalGetComponent GetSignalComponent => signal;
    }
}
