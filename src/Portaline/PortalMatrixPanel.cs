/*
 * Draws a dot-matrix sign that types a configured message into a grid of character cells. The
 * constructor splits the text at {n} into rows padded with spaces. Once the sign is active, Update
 * moves a cursor (row, col) every spin_period seconds. In Alphabet or Random mode it cycles the
 * current cell through letters; in Immediately mode it jumps straight on. Blank cells are always
 * skipped. Render always draws the frame and dim cell backgrounds, then the finished rows, the
 * finished part of the current row and the spinning letter. PortalMatrixPanelLangton rewrites row
 * 1 with a number from the level's first LangtonAnt.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("BelveRel/PortalMatrixPanel")]
class PortalMatrixPanel : Entity
{
    private SignalGetComponent signal;

    private Color color_background;
    private Color color_border;
    private Color color_digits;
    private Color color_text;

    /// <summary>
    /// One string per row, upper-cased and padded to count_cols; a space marks a blank cell.
    /// </summary>
    protected string[] mass_rows;

    protected int w;
    protected int h;

    /// <summary>
    /// Cell now being spun; every earlier cell is drawn as finished.
    /// </summary>
    protected int row;
    protected int col;

    protected int count_rows;
    protected int count_cols;

    private bool is_active;

    private const string MASS_LETTERS_POSSIBLE = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private string spin_type;
    private float state_timer;
    private float spin_period;

    /// <summary>
    /// Alphabet index for Alphabet mode; −1 means before A, so the first tick shows A.
    /// </summary>
    private int current_letter_id = -1;

    private int state_counter;
    /// <summary>
    /// Ticks spent on the current cell in Random mode.
    /// </summary>
    private int spin_counter;

    private char current_letter;

    private bool is_finished;

    public PortalMatrixPanel(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        w = data.Width;
        h = data.Height;

        count_rows = data.Int("rows", 2);
        count_cols = data.Int("cols", 6);

        color_background = Methods.GetColorFromString(data.Attr("colorBackground", "404040"));
        color_border = Methods.GetColorFromString(data.Attr("colorBorder", "DarkGreen"));
        color_digits = Methods.GetColorFromString(data.Attr("colorDigits", "004F26"));
        color_text = Methods.GetColorFromString(data.Attr("colorText", "00FF21"));

        spin_type = data.Attr("spinType", "Alphabet");
        spin_period = data.Float("spinPeriod", 0.06f);

        // Text rows beyond count_rows are dropped; rows longer than count_cols are not trimmed here.
        mass_rows = new string[count_rows];
        // Upper-casing runs first, so the {n} separator has become {N}, which is what Split looks
        // for. For example, "cool{n}panel" gives "COOL" and "PANEL", padded to "COOL  " with 6
        // columns.
        string[] rows = data.Attr("text", "COOL{n}PANEL").ToUpper().Split("{N}");

        for (int i = 0; i < Math.Min(rows.Length, count_rows); i++)
        {
            mass_rows[i] = rows[i].PadRight(count_cols, ' ');
        }
        // Rows the text does not supply are filled with blanks.
        for (int i = rows.Length; i < count_rows; i++)
        {
            mass_rows[i] = new string(' ', count_cols);
        }

        current_letter = ' ';

        Depth = data.Int("depth");

        signal = new SignalGetComponent(data);
        // Active from the start only when the signal component is empty; otherwise Activate must
        // be called.
        is_active = signal.isEmpty;
    }

    public override void Update()
    {
        base.Update();

        if (!is_active)
            return;

        if (!is_finished)
        {
            state_timer += Engine.DeltaTime;
            if (state_timer >= spin_period)
            {
                state_timer = 0f;

                // Picks one of three typing sounds, numbered 1 to 3.
                Audio.Play("event:/mitaro/keyboardType" + Calc.Random.Next(1, 4));

                switch (spin_type)
                {
                    case "Alphabet":
                        // One letter per tick from A. The cell is done when the letter matches its
                        // target, the target is blank, or Z is reached; digits never match, so
                        // they run through to Z. A target of 'C' takes three ticks.
                        current_letter = MASS_LETTERS_POSSIBLE[++current_letter_id];

                        if (mass_rows[row][col] == ' ' || current_letter == mass_rows[row][col] || current_letter_id >= MASS_LETTERS_POSSIBLE.Length - 1)
                            GotoNextLetter();

                        break;
                    case "Random":
                        current_letter = MASS_LETTERS_POSSIBLE[Methods.GetRandomizer().Next(0, MASS_LETTERS_POSSIBLE.Length)];

                        // Short-circuiting means spin_counter only counts on non-blank cells;
                        // after 6 random letters the cursor moves on.
                        if (mass_rows[row][col] == ' ' || ++spin_counter >= 6)
                            GotoNextLetter();

                        break;
                    // A spin_type that matches no case leaves the cursor where it is.
                    case "Immediately":
                        GotoNextLetter();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Advances col, wrapping to the next row, until it reaches a non-blank cell or passes the last
    /// row, which sets is_finished. It then resets the per-cell spin state for the mode.
    /// </summary>
    private void GotoNextLetter()
    {
        do
        {
            if (++col >= count_cols)
            {
                col = 0;
                if (++row >= count_rows)
                {
                    is_finished = true;
                    break;
                }
            }
        }
        while (!is_finished && mass_rows[row][col] == ' ');

        if (!is_finished)
        {
            switch (spin_type)
            {
                case "Alphabet":
                    current_letter_id = -1;
                    current_letter = ' ';
                    break;
                case "Random":
                    spin_counter = 0;
                    current_letter = MASS_LETTERS_POSSIBLE[Methods.GetRandomizer().Next(0, MASS_LETTERS_POSSIBLE.Length)];
                    break;
                case "Immediately":
                    current_letter = ' ';
                    break;
            }
        }
    }

    public override void Render()
    {
        base.Render();

        Draw.Rect(Left, Top, w, h, color_background);
        Draw.HollowRect(Left + 0, Top + 0, w, h, Color.Black);
        Draw.HollowRect(Left + 1, Top + 1, w - 2, h - 2, color_border);
        Draw.HollowRect(Left + 2, Top + 2, w - 4, h - 4, Color.Black);

        for (int r = 0; r < count_rows; r++)
        {
            for (int c = 0; c < count_cols; c++)
            {
                // Cells are 7 pixels wide and 12 tall, starting 3 pixels inside the frame; cell
                // (row 1, col 2) sits at (17, 15).
                GFX.Game["Evidence02/objects_mitaro/matrix_panel/backNumber"].Draw(Position + new Vector2(3 + 7 * c, 3 + 12 * r), Vector2.Zero, color_digits);
            }
        }

        if (!is_active)
            return;

        // Rows above the cursor are complete and drawn in full.
        for (int r = 0; r < row; r++)
            for (int c = 0; c < count_cols; c++)
            {
                if (mass_rows[r][c] != ' ')
                    GFX.Game["Evidence02/objects_mitaro/matrix_panel/" + GetFilename(mass_rows[r][c])].Draw(Position + new Vector2(3 + 7 * c, 3 + 12 * r), Vector2.Zero, color_text);
            }

        if (!is_finished)
        {
            for (int c = 0; c < col; c++)
            {
                if (mass_rows[row][c] != ' ')
                    GFX.Game["Evidence02/objects_mitaro/matrix_panel/" + GetFilename(mass_rows[row][c])].Draw(Position + new Vector2(3 + 7 * c, 3 + 12 * row), Vector2.Zero, color_text);
            }

            // A space here means the current cell shows nothing yet.
            if (current_letter != ' ')
                GFX.Game["Evidence02/objects_mitaro/matrix_panel/letter" + current_letter].Draw(Position + new Vector2(3 + 7 * col, 3 + 12 * row), Vector2.Zero, color_text);

        }
    }

    /// <summary>
    /// Maps a character to a texture name: a digit becomes "number0" plus the digit, a slash
    /// becomes "signDASH", and anything else becomes "letter" plus the character.
    /// </summary>
    private string GetFilename(char ch)
    {
        switch (ch)
        {
            case '0':
            case '1':
            case '2':
            case '3':
            case '4':
            case '5':
            case '6':
            case '7':
            case '8':
            case '9':
                return "number0" + ch;
            case '/':
                return "signDASH";
            default:
                return "letter" + ch;
        }
    }

    public void Activate()
    {
        is_active = true;
    }

    public SignalGetComponent GetSignalComponent
    {
        get { return signal; }
    }
}

[CustomEntity("BelveRel/PortalMatrixPanelLangton")]
class PortalMatrixPanelLangton : PortalMatrixPanel
{
    /// <summary>
    /// Null when the level has no LangtonAnt; the panel then keeps its own text.
    /// </summary>
    private LangtonAnt? lang;
    /// <summary>
    /// "steps" or "speed"; any other value leaves value at 0.
    /// </summary>
    private string param;

    private int value;
    private int value_old;

    private char padding_char;


    public PortalMatrixPanelLangton(EntityData data, Vector2 offset) : base(data, offset)
    {
        param = data.Attr("langtonParam", "steps");
        padding_char = data.Char("paddingChar", '0');
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        lang = (scene as Level)!.Entities.FindFirst<LangtonAnt>();

        if (lang != null)
        {
            switch (param)
            {
                case "steps":
                    value = lang.GetCountSteps;
                    break;
                case "speed":
                    value = lang.GetSpeed;
                    break;
            }

            // Overwrites row 1, so count_rows must be at least 2. For example, 42 with 6 columns
            // and padding '0' becomes "000042".
            mass_rows[1] = value.ToString().PadLeft(count_cols, padding_char);
            value_old = value;
        }
    }


    public override void Update()
    {
        base.Update();

        if (lang != null)
        {
            switch (param)
            {
                case "steps":
                    value = lang.GetCountSteps;
                    break;
                case "speed":
                    value = lang.GetSpeed;
                    break;
            }

            // Cells already typed read mass_rows directly, so a changed value shows at once
            // without retyping.
            if (value != value_old)
                mass_rows[1] = value.ToString().PadLeft(count_cols, padding_char);

            value_old = value;
        }
    }
}
