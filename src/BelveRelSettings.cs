/*
 * Defines the mod's options. Everest builds the menu items for the Create…Entry methods by name
 * convention. PortalControls and Randomizer use enum sliders that show translated labels. Changing
 * the portal control scheme in a level rebuilds the aim entities there. The portal statistic
 * toggle refreshes the statistic UI when it exists. The remaining properties are button bindings,
 * plain toggles, or flags hidden from the menu.
 */
using Celeste.Mod;
using Celeste.Mod.BelveRel.Celestris;
using Celeste.Mod.BelveRel.Portaline;
using FMOD.Studio;
using MonoMod.ModInterop;
using Celeste;
using Monocle;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using MButtons = Microsoft.Xna.Framework.Input.Buttons;

namespace Celeste.Mod.BelveRel
{
    class BelveRelSettings : EverestModuleSettings
    {
        public PortalSettings_Controls PortalControls { get; set; }
        public void CreatePortalControlsEntry(TextMenu menu, bool inGame)
        {
            // Enum.GetValues returns the values sorted by their underlying number, which keeps
            // slider positions in value order.
            Array enumObjects = Enum.GetValues(typeof(PortalSettings_Controls));
            var translationString = "MODOPTIONS_BELVEREL_PORTALCONTROLS";
            // Slider index i maps to the i-th enum value and is cast back to the enum, so enum
            // values must run 0 to n-1; a value named Abc shows the key
            // "MODOPTIONS_BELVEREL_PORTALCONTROLS_ABC".
            var menuItem = new TextMenu.Slider(Dialog.Clean(translationString), (i) => Dialog.Clean(translationString + "_" + enumObjects.GetValue(i).ToString().ToUpper()), 0, enumObjects.Length - 1, (int)PortalControls)
                .Change((value) => 
                {
                    PortalControls = (PortalSettings_Controls)value;
                    // Engine.Scene is not a Level in menus outside gameplay, so there the new
                    // value is only stored and no aim entities change.
                    Level level = Engine.Scene as Level;
                    if (level != null)
                    {
                        // Existing aim entities are removed before CreateAimEntity builds one for
                        // the new PortalControls value.
                        List<PortalAimEntity> removeList = level.Entities.FindAll<PortalAimEntity>();
                        foreach (PortalAimEntity portalAimEntity in removeList)
                        {
                            portalAimEntity.RemoveSelf();
                        }
                        WeaponController.CreateAimEntity(level);
                    }
                });
            menu.Add(menuItem);
        }

        public RandomizerEnum Randomizer { get; set; }
        public void CreateRandomizerEntry(TextMenu menu, bool inGame)
        {
            Array enumObjects = Enum.GetValues(typeof(RandomizerEnum));
            var translationString = "MODOPTIONS_BELVEREL_RANDOMIZER";
            // Same slider pattern as PortalControls, but a change only stores the value and
            // triggers no rebuild.
            var menuItem = new TextMenu.Slider(Dialog.Clean(translationString), (i) => Dialog.Clean(translationString + "_" + enumObjects.GetValue(i).ToString().ToUpper()), 0, enumObjects.Length - 1, (int)Randomizer)
                .Change((value) => { Randomizer = (RandomizerEnum)value; });
            menu.Add(menuItem);
        }

        

        /// <summary>
        /// Defaults are the B controller button and the Z key.
        /// </summary>
        [DefaultButtonBindingAttribute(MButtons.B, Keys.Z)]
        public ButtonBinding PortalShot { get; set; }

        [DefaultButtonBindingAttribute(MButtons.LeftShoulder, Keys.Tab)]
        public ButtonBinding PortalColorSwitch { get; set; }
        
        /// <summary>
        /// Defaults are the same as PortalColorSwitch: LeftShoulder and Tab.
        /// </summary>
        [DefaultButtonBindingAttribute(MButtons.LeftShoulder, Keys.Tab)]
        public ButtonBinding SwitchCharacters { get; set; }

        public bool SkipCutscenes { get; set; } = false;
        public bool TetrisVisualEffects { get; set; } = true;

        /// <summary>
        /// SettingIgnore keeps these flags out of the generated options menu.
        /// </summary>
        [SettingIgnore]
        public bool DebugStuffs { get; set; } = false;
        [SettingIgnore]
        public bool CurlyBraceDanceBattle_PlayerImitateDash { get; set; } = false;
        [SettingIgnore]
        public bool Radiance_SkipPhase2 { get; set; } = false;

        /// <summary>
        /// Backing field shared by the custom toggle and the ShowPortalsStatistic property; the
        /// toggle reads its value when the menu is built.
        /// </summary>
        bool __ShowPortalsStatistic = false;
        [DefaultButtonBindingAttribute(MButtons.RightShoulder, Keys.Q)]
        public ButtonBinding StatisticPageChange { get; set; }

        public void CreateShowPortalsStatisticEntry(TextMenu menu, bool inGame)
        {
            var statisticToggle = new TextMenu.OnOff(Dialog.Clean("MODOPTIONS_BELVEREL_SHOWPORTALSSTATISTIC"), __ShowPortalsStatistic);
            statisticToggle.Change((value) =>
            {
                __ShowPortalsStatistic = value;
                // Recalculate runs only in a level and only while a PortalStatisticUI instance
                // exists.
                if (Engine.Scene is Level && PortalStatisticUI.Instance != null)
                {
                    PortalStatisticUI.Instance.Recalculate();
                }
            });
            menu.Add(statisticToggle);
        }
        /// <summary>
        /// Assigning the property directly updates the field only and does not call Recalculate,
        /// unlike the menu toggle.
        /// </summary>
        public bool ShowPortalsStatistic {get => __ShowPortalsStatistic; set{  __ShowPortalsStatistic = value; } }

    }
}
