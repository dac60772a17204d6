using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// One line of the terminal: either output text or a prompt line the user types into.
    /// </summary>
    class UbuntuTerminalLine
    {
        public Color color;
        public bool is_user_input;
        public string text;

        public UbuntuTerminalLine(Color color, bool is_user_input, string text)
        {
            this.color = color;
            this.is_user_input = is_user_input;
            this.text = text;
        }

        public void SetText(string text) { this.text = text; }
    }

    /// <summary>
    /// Fake Linux terminal window on the HUD: a title bar and a list of lines, the newest at the
    /// bottom. Position is the window's top-left corner in HUD pixels (1920x1080).
    /// </summary>
    class UbuntuTerminalUI : Entity
    {
        /// <summary>
        /// The terminal last added to a scene; CustomLogger writes into it.
        /// </summary>
        public static UbuntuTerminalUI Instance;

        /// <summary>
        /// Shown before the text of every prompt line.
        /// </summary>
        public const string PROMPT = "madeline@celeste:~$ ";
        /// <summary>
        /// Height of the title bar; the interactive window drags by it.
        /// </summary>
        public const int TITLE_HEIGHT = 54;
        const int LINE_HEIGHT = 30;
        const float TEXT_SCALE = 0.5f;

        protected int width, height;
        protected string title;
        protected List<UbuntuTerminalLine> lines;
        /// <summary>
        /// Set while a typed command runs; output then follows the command's line.
        /// </summary>
        protected bool is_command_running;

        public UbuntuTerminalUI(Vector2 position, int width, int height, string title) : base(position)
        {
            this.width = width;
            this.height = height;
            this.title = title;
            lines = new List<UbuntuTerminalLine>();
            Tag = Tags.HUD;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            Instance = this;
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            if (Instance == this) Instance = null;
        }

        /// <summary>A window left open when its level ends is no longer the terminal of any level.</summary>
        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
            if (Instance == this) Instance = null;
        }

        public void SetWidth(int width) { this.width = width; }
        public void SetHeight(int height) { this.height = height; }

        /// <summary>
        /// Adds an output line (is_user_input false) or a prompt line with starting text. The line
        /// above is finished then, and goes to the log as the terminal shows it.
        /// </summary>
        public void GotoNewLine(Color color, bool is_user_input, string text)
        {
            if (lines.Count > 0) Logger.Log("BelveRel/Terminal", Shown(GetCurrentLine));
            lines.Add(new UbuntuTerminalLine(color, is_user_input, text));
        }

        /// <summary>
        /// Adds an output line that comes from outside a command (a log line): above the prompt line
        /// being typed, which keeps its text and stays last. Otherwise as GotoNewLine.
        /// </summary>
        public void AddOutsideLine(Color color, string text)
        {
            if (is_command_running || GetCurrentLine == null || !GetCurrentLine.is_user_input)
            {
                GotoNewLine(color, false, text);
                return;
            }
            Logger.Log("BelveRel/Terminal", text);
            lines.Insert(lines.Count - 1, new UbuntuTerminalLine(color, false, text));
        }

        /// <summary>
        /// Adds an empty prompt line for the user to type into.
        /// </summary>
        public void GotoNewLine()
        {
            GotoNewLine(Color.White, true, "");
        }

        /// <summary>
        /// A line's text as the terminal shows it: a prompt line after the prompt.
        /// </summary>
        static string Shown(UbuntuTerminalLine line) => line.is_user_input ? PROMPT + line.text : line.text;

        /// <summary>
        /// The last line; null while the terminal is empty.
        /// </summary>
        public UbuntuTerminalLine GetCurrentLine => lines.Count > 0 ? lines[lines.Count - 1] : null;

        /// <summary>
        /// Appends text to the current line at once (a new prompt line if there is none).
        /// </summary>
        public void AddSymbols(string symbols)
        {
            if (lines.Count == 0) GotoNewLine();
            GetCurrentLine.SetText(GetCurrentLine.text + symbols);
        }

        /// <summary>
        /// Types text into the current line, one character every delay seconds.
        /// </summary>
        public IEnumerator AddSymbols(string symbols, float delay)
        {
            foreach (char c in symbols)
            {
                AddSymbols(c.ToString());
                yield return delay;
            }
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Render()
        {
            base.Render();
            Vector2 pos = Position;
            Draw.Rect(pos, width, height, new Color(48, 10, 36) * 0.95f);
            Draw.Rect(pos, width, TITLE_HEIGHT, new Color(44, 44, 44));
            Draw.HollowRect(pos, width, height, Color.Black);
            ActiveFont.Draw(title, pos + new Vector2(width / 2f, TITLE_HEIGHT / 2f), new Vector2(0.5f, 0.5f), Vector2.One * TEXT_SCALE, Color.White);

            // Only the newest lines that fit under the title bar are drawn.
            int fit = (height - TITLE_HEIGHT - 20) / LINE_HEIGHT;
            int first = System.Math.Max(0, lines.Count - fit);
            for (int i = first; i < lines.Count; i++)
            {
                UbuntuTerminalLine line = lines[i];
                ActiveFont.Draw(Shown(line), pos + new Vector2(16f, TITLE_HEIGHT + 10 + (i - first) * LINE_HEIGHT), Vector2.Zero, Vector2.One * TEXT_SCALE, line.color);
            }
        }
    }
}
