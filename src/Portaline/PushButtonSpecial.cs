/*
 * Makes a push button whose every press flips its signal and then runs one fixed command named by
 * the command attribute. Commands start cutscenes unless a session flag says they ran, send
 * follow-up signals, clear pellets, shots, doors and platforms, reset other puzzle entities, spawn
 * shots or edit the module's saved completion flags. An empty or unknown command only toggles the
 * signal.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/PushButtonSpecial")]
    internal class PushButtonSpecial: PushButton
    {
        //Немного своеобразная кнопка, предназначенная для выполнения жестко заданных команд
        //Команды жестко прописаны в этом файле и некоторые из них сделаны для конкретных сценариев

        string command;

        public PushButtonSpecial(EntityData data, Vector2 offset):base(data, offset)
        {
            command = data.Attr("command", "");
        }

        /// <summary>
        /// Activate and Deactivate both route to the same toggle, so the base press handler's
        /// choice between them makes no difference.
        /// </summary>
        public override bool Activate()
        {
            return GetSignalSpecial();
        }

        public override bool Deactivate()
        {
            return GetSignalSpecial();
        }

        bool GetSignalSpecial()
        {
            // base here is PushButton, which plays the click and moves the sprite. Because the
            // branch always calls the method that matches the current state, is_change is always
            // true.
            bool is_change = is_activated ? base.Deactivate() : base.Activate();
            if (is_change)
            {
                // Runs on every change, on and off alike, so two presses run the command twice.
                switch (command)
                {
                    case "R11_answer_yes":
                        // While the session flag is unset, a press starts the dialogue cutscene;
                        // otherwise it sends R11_door2 on.
                        if(!level.Session.GetFlag("R11_answer_yes"))
                        {
                            level.Add(new CS_A11_ImportantDialogue(level.Tracker.GetEntity<Player>()));
                        }
                        else
                        {
                            PortalController.SendSignal(level, "R11_door2", true);
                        }
                        break;
                    case "R13_pellets1_disable":
                        foreach (PelletShot p in level.Entities.FindAll<PelletShot>())
                            p.RemoveSelf();
                        // Removes every shot in flight and calls ShotCatched on each pellet within
                        // 540 px of the button's center.
                        foreach (Pellet pellet in level.Entities.FindAll<Pellet>().FindAll(t=> Vector2.Distance(Center, t.Center) <= 540))
                            pellet.ShotCatched();

                        break;
                    case "R14_glassdoor":
                        if (!level.Session.GetFlag("R14_glassdoor"))
                        {
                            level.Add(new CS_A14_Glassdoor(level.Tracker.GetEntity<Player>()));
                        }
                        break;
                    case "R14_gaybabyjail":
                        foreach (Door d in level.Entities.FindAll<Door>())
                        {
                            d.SoftlockOpen(false);
                        }
                        level.Session.SetFlag("R14_gaybabyjail_opened");
                        break;
                    case "R16_bird09":
                        foreach (Door d in level.Entities.FindAll<Door>()) //Открыть все двери
                            d.SoftlockOpen(true);
                        foreach (Pellet p in level.Entities.FindAll<Pellet>()) //Вернуть все пеллеты
                            p.ShotCatched();
                        foreach (PelletShot p in level.Entities.FindAll<PelletShot>()) //Убрать все выстрелы пеллетов
                            p.RemoveSelf();
                        foreach (TrackPlatform p in level.Entities.FindAll<TrackPlatform>()) //Убрать все движущиеся платформы
                            p.RemoveSelf();
                        foreach (JumpthruPlatform p in level.Entities.FindAll<JumpthruPlatform>()) //Убрать все пинбольные платформы
                            p.RemoveSelf();
                        // Both R16 laser signals are forced on. After that comes either the bird
                        // cutscene or, if D01_BirdCutscene is already set, the finish signal.
                        PortalController.SendSignal(level, "R16_laser31", true);
                        PortalController.SendSignal(level, "R16_laser32", true);

                        if (!level.Session.GetFlag("D01_BirdCutscene"))
                        {
                            level.Add(new CS_D01_Bird(level.Tracker.GetEntity<Player>()));
                        }
                        else
                        {
                            PortalController.SendSignal(level, "R16_bird09_finish", true);
                        }
                        break;
                    case "GameOFLife_Restart":
                        // Restart and Clear apply to every GameOfLife and LangtonAnt in the level,
                        // not only nearby ones.
                        foreach (GameOfLife gameOfLife in level.Entities.FindAll<GameOfLife>())
                        {
                            gameOfLife.Restart();
                        }
                        break;
                    case "LangtonAnt_Clear":
                        foreach (LangtonAnt langtonAnt in level.Entities.FindAll<LangtonAnt>())
                        {
                            langtonAnt.Clear();
                        }
                        break;
                    case "fusion_genshot":
                        // Spawns a shot 160 px above the button and 24 px to its left (to its
                        // right in the _right variant), then has every basket recheck its shots.
                        level.Add(new HelpyShot(Center + new Vector2(-24, -160)));
                        foreach (HelpyBasket basket in level.Entities.FindAll<HelpyBasket>())
                        {
                            basket.RecheckShots();
                        }
                        break;
                    case "fusion_genshot_right":
                        level.Add(new HelpyShot(Center + new Vector2(24, -160)));
                        foreach (HelpyBasket basket in level.Entities.FindAll<HelpyBasket>())
                        {
                            basket.RecheckShots();
                        }
                        break;
                    case "Celestris_ClearCompletionFlags":
                        // Changes the module's save data rather than the session, so the effect
                        // outlasts the current level.
                        BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Clear();
                        break;
                    case "Celestris_Found12Keys":
                        BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Add("CC_Celestris_Found12Keys");
                        break;
                }
            }

            return is_change;
        }
    }
}
