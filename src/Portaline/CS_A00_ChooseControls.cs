/*
 * Runs a HUD overlay that makes the player pick portal controls, controller or mouse, before play
 * goes on. OnBegin locks the player, marks the choice as shown in the mod session, builds the two
 * choice dialogues and starts the Cutscene coroutine. The coroutine fades in a dark backdrop and
 * then lets menu up/down move the selection until Talk is pressed. It then runs the chosen
 * dialogue's action and rebuilds the aim entity so it matches the new setting. Render draws the
 * backdrop, both dialogues and the prompts every frame, scaled by the same fade value.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_A00_ChooseControls : CutsceneEntity {
    Level level;
    Player player;
    HelpCustomChooseDialogue[] mass_dialogues;
    int index;
    float alpha_back;
    public CS_A00_ChooseControls(Player player) : base(true, false) {
        // On the HUD tag, Render draws in screen space, which is why the backdrop and text use
        // 1920x1080-sized coordinates.
        Tag = Tags.HUD;
        this.player = player;
    }
    public override void OnBegin(Level level) {
        this.level = level;
        Methods.PlayerLock(player, true);
        // This records in the mod session that the choice screen has been shown.
        BelveRelModule.Instance.Session.wasHelpChooseControls = true;
        CreateDialogues();
        Add(new Coroutine(Cutscene(level)));
    }
    private void CreateDialogues() {
        MTexture portrait_madeline = GFX.Portraits["textbox/madeline"];
        int width = 310;
        int height = 220;
        int dy = 300;
        int portrait_y = 140;
        // Both dialogues share width, portrait and portrait_y. The second gets height + dy = 520
        // instead of 220, plus an extra false argument that HelpCustomChooseDialogue interprets.
        mass_dialogues = new HelpCustomChooseDialogue[2];
        mass_dialogues[0] = new HelpCustomChooseDialogue(
            portrait_madeline, GFX.Portraits["madeline/normal04"],
            Dialog.Clean("BELVEREL_PORTAL_HELPCHOOSECONTROLS_CONTROLLER"),
            () => BelveRelModule.Settings.PortalControls = PortalSettings_Controls.Controller,
            0, width, height, portrait_y);
        mass_dialogues[1] = new HelpCustomChooseDialogue(
            portrait_madeline, GFX.Portraits["madeline/together00"],
            Dialog.Clean("BELVEREL_PORTAL_HELPCHOOSECONTROLS_MOUSE"),
            () => BelveRelModule.Settings.PortalControls = PortalSettings_Controls.Mouse,
            1, width, height + dy, portrait_y, false);
    }
    private IEnumerator Cutscene(Level level) {
        while (alpha_back < 1f) {
            // The fade lasts about 0.7 s. At 60 fps DeltaTime is about 0.0167, so each frame adds
            // about 0.024 and the loop ends after about 42 frames, possibly just above 1.
            alpha_back += Engine.DeltaTime / 0.7f;
            yield return null;
        }
        // Input is read only after the fade ends. The dialogues' Update runs only in this waiting
        // loop.
        while (!Input.Talk.Pressed) {
            if (Input.MenuUp.Pressed) {
                index--;
                // The index wraps, so pressing up on entry 0 selects the last entry (1).
                SetDialogueIndex(index < 0 ? mass_dialogues.Length - 1 : index);
            }
            if (Input.MenuDown.Pressed) {
                index++;
                SetDialogueIndex(index >= mass_dialogues.Length ? 0 : index);
            }
            for (int i = 0; i < mass_dialogues.Length; i++) {
                mass_dialogues[i].Update();
            }
            yield return null;
        }
        Methods.PlayerLock(player, false);
        // index still holds the last value SetDialogueIndex stored, and it starts at 0
        // (controller) if the player never moved. The action handed to that dialogue in
        // CreateDialogues writes PortalControls.
        mass_dialogues[index].GetAction();
        foreach (PortalAimEntity entity in level.Entities.FindAll<PortalAimEntity>()) {
            entity.RemoveSelf();
        }
        // CreateAimEntity reads PortalControls, so it has to come after the action above.
        WeaponController.CreateAimEntity(level);
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        // HelpMessage entities are made visible again once the overlay closes.
        foreach (HelpMessage entity in level.Entities.FindAll<HelpMessage>()) {
            entity.SetVisible(true);
        }
        Methods.PlayerLock(player, false);
    }
    public override void SceneEnd(Scene scene) {
        base.SceneEnd(scene);
    }
    /// <summary>
    /// Stores the already-wrapped index and marks only that dialogue as chosen, e.g. index 1 gives
    /// SetChoosen(false) on entry 0 and SetChoosen(true) on entry 1.
    /// </summary>
    private void SetDialogueIndex(int index) {
        this.index = index;
        for (int i = 0; i < mass_dialogues.Length; i++) {
            mass_dialogues[i].SetChoosen(i == index);
        }
    }
    public override void Render() {
        base.Render();
        // Covers the whole HUD with black at 94% opacity, multiplied by the fade value.
        Draw.Rect(new Rectangle(0, 0, 1922, 1082), Color.Black * (0.94f) * alpha_back);
        foreach (HelpCustomChooseDialogue dialogue in mass_dialogues) {
            dialogue.Render(alpha_back);
        }
        MTexture button = Input.GuiButton(Input.Talk);
        button.Draw(new Vector2(840f, 940f), new Vector2(button.Width / 2, button.Height / 2), Color.White);
        ActiveFont.Draw(Dialog.Get("BELVEREL_PORTAL_HELPCHOOSECONTROLS_CHOOSE"), new Vector2(960f, 170f), new Vector2(0.5f, 0.5f), new Vector2(1.2f, 1.2f), Color.White);
        ActiveFont.Draw(Dialog.Get("BELVEREL_PORTAL_HELPCHOOSECONTROLS_CONFIRM"), new Vector2(1000f, 940f), new Vector2(0.5f, 0.5f), new Vector2(0.8f, 0.8f), Color.White);
    }
}
