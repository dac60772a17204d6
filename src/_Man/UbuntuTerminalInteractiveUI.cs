/*
 * An interactive terminal window that writes a greeting when added, takes keyboard text while
 * visible and runs each entered line as a command. Commands can list rooms or entity kinds, go to
 * a room, spawn, remove or replace entities, or change debug state. Update lets the mouse drag the
 * title bar and resize the window from its right and bottom edges. Show and Hide pair the player
 * lock with subscribing and unsubscribing OnTextInput, and guard on Visible so repeated calls
 * don't subscribe twice. Render checks Escape and hides the window.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel._Man;

class UbuntuTerminalInteractiveUI : UbuntuTerminalUI
{
    Level level;

    /// <summary>
    /// Mouse offset from the window's top-left, refreshed only while no button is held; a title
    /// drag keeps this offset so the window doesn't jump to the cursor.
    /// </summary>
    Vector2 md;
    /// <summary>
    /// The zone under the mouse (an edge or the title bar), or empty for none. It is chosen while
    /// the button is up and frozen during a capture, and Render picks the cursor image from it.
    /// </summary>
    string cursor_action;
    /// <summary>
    /// True from a left press until release; while set, the hover zone is not recomputed.
    /// </summary>
    bool is_cursor_captured;

    /// <summary>
    /// Seconds left before another backspace is accepted.
    /// </summary>
    float delay_backspace;
    public UbuntuTerminalInteractiveUI(Vector2 position, int width, int height, string title) : base(position, width, height, title) 
    {
        // Starting hidden lets the Show call in Added pass its guard and subscribe to text input.
        Visible = false;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        // Kept for Tracker and session lookups in commands and in Show and Hide.
        level = scene as Level;

        GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_START01"));
        GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_START02"));
        GotoNewLine(Color.White, false, "");
        // This argument-less call, also made after every command, starts the line the user types
        // on.
        GotoNewLine();

        Show();
    }

    #region Events
    public override void Update()
    {
        base.Update();
        if (delay_backspace > 0) delay_backspace -= Engine.DeltaTime;
        if (!is_cursor_captured)
        {
            if (MInput.Mouse.WasMoved)
            {
                md = MInput.Mouse.Position - new Vector2(Left, Top);

                // Zones are tested in order, so a corner near both the left and top edges counts
                // as resizeHL. Each edge band reaches 3 pixels either side of the border. Example:
                // Left=100 and width=600, with the mouse at x=702 and y inside the height, gives
                // md.X=602 and |602-600|=2, so resizeHR.
                cursor_action = Math.Abs(md.X) <= 3 && md.Y >= 0 && md.Y < height ? "resizeHL" :
                                Math.Abs(md.X - width) <= 3 && md.Y >= 0 && md.Y < height ? "resizeHR" :
                                Math.Abs(md.Y) <= 3 && md.X >= 0 && md.X < width ? "resizeVU" :
                                Math.Abs(md.Y - height) <= 3 && md.X >= 0 && md.X < width ? "resizeVD" :
                                md.X >= 0 && md.X <= width && md.Y >= 0 && md.Y < TITLE_HEIGHT ? "titleCaptured" :
                                "";
            }

            // A press captures even when no zone is under the mouse; that drag then does nothing
            // until release.
            if (MInput.Mouse.PressedLeftButton)
            {
                is_cursor_captured = true;
            }
        }
        else if (is_cursor_captured)
        {
            // Releasing ends the capture and clears the zone, so the cursor image is the arrow
            // until the mouse moves again.
            if (!MInput.Mouse.CheckLeftButton)
            {
                is_cursor_captured = false;
                cursor_action = "";
            }
            else if (MInput.Mouse.WasMoved)
            {
                switch (cursor_action)
                {
                    case "titleCaptured":
                        {
                            Vector2 mp = MInput.Mouse.Position;
                            // Subtracting the grab offset keeps the clicked point under the
                            // cursor.
                            Left = mp.X - md.X;
                            Top = mp.Y - md.Y;
                        }
                        break;
                    case "resizeHR":
                        {
                            // Width follows the cursor's distance from Left, with a floor of 600;
                            // a cursor at Left+450 still gives 600.
                            SetWidth((int)Math.Max(600, MInput.Mouse.Position.X - Left));
                        }
                        break;
                    case "resizeVD":
                        {
                            // Height follows the cursor's distance from Top, with a floor of 300.
                            SetHeight((int)Math.Max(300, MInput.Mouse.Position.Y - Top));
                        }
                        break;
                }
            }
        }
    }

    #endregion

    #region Functions
    /// <summary>
    /// Parses a line into an optional "sudo " prefix, a command word, positional arguments up to
    /// the first token starting with '-', and then flag parameters. Sudo sets user, which lets goto
    /// skip the room-exists check and is passed to entity creation. An unrecognized command with at
    /// least one argument passes the count check and matches no case, so nothing happens.
    /// </summary>
    void ProcessCommand(string line)
    {
        // The prefix counts only when followed by a space; it is stripped before splitting.
        bool user = line.StartsWith("sudo ");
        if (user) line = line.Substring(5);
        // Splits on single spaces, so a doubled space yields an empty token that counts as a
        // positional argument.
        string[] args1 = line.Split(' ');

        string command = args1[0];

        // Example: "spawn cat -x 40 -c 3" gives command spawn, args [cat], then x=40 and c=3 as
        // ints.
        int arg_need = command == "replace" ? 2 :
                       command == "man" ? 0 : 1;
        int arg_count = 0;

        for (int i = 1; i < args1.Length; i++)
        {
            if (args1[i].StartsWith("-")) break;
            arg_count++;
        }

        if (arg_count < arg_need)
        {
            PrintError(Dialog.Get("BELVEREL_UBUNTU_TERMINAL_ERROR_NOTENOUGHARGUMENTS"));
            return;
        }

        // Only the positional tokens are copied; commands read args[0] or args[1] and ignore any
        // extras.
        string[] args = new string[arg_count];
        for (int i = 0; i < arg_count; i++)
        {
            args[i] = args1[i + 1];
        }

        #region Prepare params
        Dictionary<string, object> list_params = new Dictionary<string, object>();
        string last_param_name = "";
        // A flag defaults to true; a following bare token replaces it as an int if it parses, else
        // a float, else a string. Bare tokens before any flag are dropped, and a repeated flag
        // takes the later value.
        for (int i = arg_count + 1; i < args1.Length; i++)
        {
            string value = args1[i];

            if (value.StartsWith("-"))
            {
                list_params[last_param_name = value.Substring(1)] = true;
            }
            else
            {
                if (list_params.Count > 0)
                {
                    object param_value = value;

                    if (int.TryParse(value, out int n))
                    {
                        param_value = n;
                    }
                    else if (float.TryParse(value, out float m))
                    {
                        param_value = m;
                    }

                    list_params[last_param_name] = param_value;
                }
            }
        }

        Player player = level.Tracker.GetEntity<Player>();
        #endregion

        switch (command)
        {
            #region Generic Commands
            // "list levels" prints every room name of the map on one line; "list objtypes" prints
            // labels for a fixed set of entity kinds.
            case "list":
                {
                    switch (args[0])
                    {
                        case "levels":
                            {
                                string text = "";
                                foreach (LevelData lvl in level.Session.MapData.Levels)
                                {
                                    text += ' ' + lvl.Name;
                                }
                                // Each name was prefixed with a space, and Substring(1) drops the
                                // leading one.
                                GotoNewLine(Color.White, false, text.Substring(1));
                            }
                            break;
                        case "objtypes":
                            {
                                EntityTypeEnum[] ls = new EntityTypeEnum[] 
                                    { EntityTypeEnum.Maddy, EntityTypeEnum.Baddy, EntityTypeEnum.DashRefill, EntityTypeEnum.DashRefillTwo,
                                        EntityTypeEnum.Strawberry, EntityTypeEnum.Key, EntityTypeEnum.BadelineBoost, EntityTypeEnum.BadelineChaser,
                                        EntityTypeEnum.BadelineBoss, EntityTypeEnum.Seeker,
                                        EntityTypeEnum.BoosterBlue, EntityTypeEnum.BoosterRed, EntityTypeEnum.Kevin, EntityTypeEnum.Bumper, EntityTypeEnum.Jelly,
                                        EntityTypeEnum.Fish, EntityTypeEnum.Lightbox, EntityTypeEnum.Lightwall, EntityTypeEnum.Cube, EntityTypeEnum.Turret,
                                        EntityTypeEnum.PortalDoor, EntityTypeEnum.Cat,
                                    };
                                string text = "";
                                foreach (EntityTypeEnum en in ls)
                                {
                                    text += ' ' + ConversionController.GetEntityLabel(en);
                                }
                                GotoNewLine(Color.White, false, text.Substring(1));
                            }
                            break;
                        default:
                            PrintError(Dialog.Get("BELVEREL_UBUNTU_TERMINAL_ERROR_NOLISTARG"));
                            return;
                    }
                }
                break;
            case "goto":
                {
                    // Without sudo the room name must exist in the map; with sudo any name goes to
                    // the cutscene.
                    if (!level.Session.MapData.Levels.Exists(t => t.Name == args[0]) && !user)
                    {
                        PrintError(Dialog.Get("BELVEREL_UBUNTU_TERMINAL_ERROR_LEVELNOTEXISTS").Replace("{arg0}", args[0]));
                        return;
                    }
                    level.Add(new ChangeLevelCutscene(player, args[0], Vector2.Zero, false, false));
                    // Hiding releases the player lock and text capture before the level change
                    // plays.
                    Hide();
                }
                break;
            #region Entities things
            case "spawn":
                {
                    string error = "";

                    // Checks run in order and the first message wins: the entity name first, then
                    // x, y, w, h and c must have parsed as ints. A flag with no value stays bool
                    // true and a value like 1.5 is a float, so both are rejected.
                    if (error == "") error = ConversionController.CheckErrors(args[0]);
                    if (error == "") error = CheckParamType("x;y;w;h;c", typeof(int), list_params);
                    
                    if (error != "")
                    {
                        PrintError(error);
                        return;
                    }

                    Rectangle level_bound = level.Bounds;

                    int count = 1;
                    // Spawns one entity unless -c is given; zero or a negative count spawns
                    // nothing.
                    if (list_params.ContainsKey("c")) count = (int)list_params["c"];

                    bool param_x = list_params.ContainsKey("x");
                    bool param_y = list_params.ContainsKey("y");

                    // Given coordinates are used as world positions as written, while random picks
                    // fall inside the room's bounds, with Right and Bottom excluded.
                    float pos_x = param_x ? (int)list_params["x"] : 0;
                    float pos_y = param_y ? (int)list_params["y"] : 0;

                    for (int i = 0; i < count; i++)
                    {
                        // With both coordinates given, one pass is made and the point is kept even
                        // inside a Solid. Otherwise up to 20 random points are tried for one not
                        // inside a Solid, and if all collide, the last pick is used.
                        for (int atm = param_x && param_y ? 1 : 20; atm > 0; atm--)
                        {
                            if(!param_x) pos_x = Calc.Random.Next(level_bound.Left, level_bound.Right);
                            if(!param_y) pos_y = Calc.Random.Next(level_bound.Top, level_bound.Bottom);

                            if (level.CollideCheck<Solid>(new Vector2(pos_x, pos_y))) continue;

                            break;
                        }

                        Vector2 pos = new Vector2(pos_x, pos_y);

                        EntityTypeEnum type = ConversionController.GetEntityType(args[0]);

                        // A cat without an explicit y snaps to the 8-pixel grid, then steps down
                        // until it meets a solid or the room's bottom and sits one tile above. For
                        // example y=37 becomes 32, and if the first solid is at 64 the cat lands at 56.
                        if (type == EntityTypeEnum.Cat && !param_y)
                        {
                            pos.Y -= pos.Y % 8;
                            while (!level.CollideCheck<Solid>(pos) && pos.Y < level_bound.Bottom)
                            {
                                pos.Y += 8;
                            }
                            pos.Y -= 8;
                        }

                        // The whole parameter dictionary, including x, y and c, goes to the
                        // factory along with the sudo flag.
                        level.Add(ConversionController.CreateEntity(type, pos, list_params, user));
                    }
                }
                break;
            case "remove":
                {
                    // Removes every level entity that ConversionController matches to the named
                    // type; an unknown name prints an error instead.
                    EntityTypeEnum type = ConversionController.GetEntityType(args[0]);
                    if (type == EntityTypeEnum.None)
                    {
                        PrintError(Dialog.Get("BELVEREL_UBUNTU_TERMINAL_ERROR_ENTITYDOESNTEXISTS").Replace("{args0}", args[0]));
                        return;
                    }
                    foreach(Entity entity in level.Entities)
                    {
                        if (ConversionController.CheckEntityIsIt(type, entity))
                        {
                            entity.RemoveSelf();
                        }
                    }
                }
                break;
            case "replace":
                {
                    // Both names are validated before any entity is touched.
                    EntityTypeEnum from = ConversionController.GetEntityType(args[0]);
                    EntityTypeEnum to = ConversionController.GetEntityType(args[1]);

                    if (from == EntityTypeEnum.None)
                    {
                        PrintError(Dialog.Get("BELVEREL_UBUNTU_TERMINAL_ERROR_ENTITYDOESNTEXISTS").Replace("{args0}", args[0]));
                        return;
                    }
                    if (to == EntityTypeEnum.None)
                    {
                        PrintError(Dialog.Get("BELVEREL_UBUNTU_TERMINAL_ERROR_ENTITYDOESNTEXISTS").Replace("{args0}", args[1]));
                        return;
                    }

                    foreach (Entity entity in level.Entities)
                    {
                        if (ConversionController.CheckEntityIsIt(from, entity))
                        {
                            // The replacement inherits the old entity's width and height as the w
                            // and h parameters.
                            Dictionary<string, object> list_argv = new Dictionary<string, object>();
                            list_argv.Add("w", (int)entity.Width);
                            list_argv.Add("h", (int)entity.Height);
                            Entity replacement = ConversionController.CreateEntity(to, entity.Center, list_argv, user);
                            // Setting Center again after construction places the replacement on
                            // the old center whatever the factory does with the position.
                            replacement.Center = entity.Center;
                            level.Add(replacement);
                            entity.RemoveSelf();
                        }
                    }
                }
                break;
            #endregion
            #region DEBUG commands
            // Numbered debug actions: 0 and 1 activate the strawberry count displays, 2 and 3
            // adjust the save's strawberry total, 4 resets the module's moonberry record, and 5
            // logs hidden fields of the first moon strawberry. Any other value does nothing.
            case "debug":
                {
                    switch (args[0])
                    {
                        case "0":
                            {
                                level.strawberriesDisplay.Active = true;
                            }
                            break;
                        case "1":
                            {
                                level.Entities.FindFirst<TotalStrawberriesDisplay>().Active = true;
                            }
                            break;
                        case "2":
                            {
                                // With a total of 10, the safe copy becomes 8 and the total
                                // becomes 9.
                                SaveData.Instance.TotalStrawberries_Safe = SaveData.Instance.TotalStrawberries - 2;
                                SaveData.Instance.TotalStrawberries--;
                            }
                            break;
                        case "3":
                            {
                                SaveData.Instance.TotalStrawberries++;
                            }
                            break;
                        case "4":
                            {
                                BelveRelModule.Instance.SaveData.CelestrisMoonberryRecord = 0;
                            }
                            break;
                        case "5":
                            {
                                Strawberry moonB = level.Entities.FindAll<Strawberry>().FirstOrDefault(t => t.Moon);
                                if (moonB != null)
                                    Methods.DebugLogHiddenFields(typeof(Strawberry), moonB);
                            }
                            break;
                    }
                }
                break;
                #endregion
            #endregion
        }
    }
    /// <summary>
    /// Splits a semicolon-separated name list and returns a message for the first name present
    /// whose value's runtime type isn't exactly type; absent names pass. The empty string means
    /// every present name matched, which callers treat as success.
    /// </summary>
    string CheckParamType(string params_float, Type type, Dictionary<string, object> list_params)
    {
        foreach(string param in params_float.Split(';'))
        {
            if (list_params.ContainsKey(param) && list_params[param].GetType() != type)
            {
                return $"Param {param} is not a number.";
            }
        }

        return "";
    }
    /// <summary>
    /// Writes the message in red, then a blank red line.
    /// </summary>
    void PrintError(string text)
    {
        GotoNewLine(Color.Red, false, text);
        GotoNewLine(Color.Red, false, "");
    }
    #endregion

    #region Visual Functions
    public void Show()
    {
        if (Visible) return;
        Visible = true;
        // Active gates Update, so dragging and the backspace timer are paused while hidden.
        Active = true;
        Methods.PlayerLock(level.Tracker.GetEntity<Player>(), true);

        TextInput.OnInput += OnTextInput;
    }
    public void Hide()
    {
        if (!Visible) return;
        Visible = false;
        Active = false;
        Methods.PlayerLock(level.Tracker.GetEntity<Player>(), false);

        TextInput.OnInput -= OnTextInput;
    }
    // A window that leaves the scene while open stops taking typed text.
    public override void Removed(Scene scene) { Hide(); base.Removed(scene); }
    /// <summary>
    /// Scene end runs the same Hide, releasing the player lock as well as text capture.
    /// </summary>
    public override void SceneEnd(Scene scene) { Hide(); base.SceneEnd(scene); }
    /// <summary>
    /// Handles each character typed while subscribed. The quick-restart input is consumed first so
    /// its key doesn't act during typing. Text is ignored unless the current line is a user input
    /// line.
    /// </summary>
    public void OnTextInput(char c)
    {
        Input.QuickRestart.ConsumeBuffer();
        Input.QuickRestart.ConsumePress();

        UbuntuTerminalLine cline = GetCurrentLine;
        if (!cline.is_user_input) return;

        switch (c)
        {
            case '\r':
                {
                    // The flag is raised only around the call; afterwards a fresh input line opens
                    // even when the command printed an error.
                    is_command_running = true;
                    ProcessCommand(cline.text);
                    is_command_running = false;
                    GotoNewLine();
                    break;
                }
            case '\b':
                {
                    // Backspace is throttled to one deletion per 0.06 seconds; Update counts the
                    // time down.
                    if (delay_backspace <= 0)
                    {
                        if (cline.text.Length > 0)
                            cline.SetText(cline.text.Substring(0, cline.text.Length - 1));
                        // The timer restarts even when the line was already empty.
                        delay_backspace = 0.06f;
                    }
                    break;
                }
            default:
                {
                    // Every other character, including other control characters, is appended as
                    // text.
                    AddSymbols(c.ToString());
                    break;
                }
        }
    }
    public override void Render()
    {
        base.Render();

        // Edge zones draw a resize cursor centered on the mouse; anything else draws the arrow
        // with its top-left at the mouse.
        switch (cursor_action)
        {
            case "resizeHL":
            case "resizeHR":
                {
                    GFX.Gui["Evidence02/ubuntuTerminal/cursorResizeH"].DrawCentered(MInput.Mouse.Position);
                }
                break;
            case "resizeVU":
            case "resizeVD":
                {
                    GFX.Gui["Evidence02/ubuntuTerminal/cursorResizeV"].DrawCentered(MInput.Mouse.Position);
                }
                break;
            default:
                {
                    GFX.Gui["Evidence02/ubuntuTerminal/cursorArrow"].Draw(MInput.Mouse.Position);
                }
                break;
        }

        // Render runs only while the window is visible, so this check only hides an open window.
        if (Input.ESC.Check)
        {
            Hide();
        }
    }
    #endregion
}
