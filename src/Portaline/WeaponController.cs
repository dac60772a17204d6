/*
 * Keeps the portal weapon state in the mod session as a left and a right mouse action, and mirrors
 * whether any weapon is held into SaveData.WeaponLoaded. SetWeapon and ClearWeapon change the
 * actions and call SetEnabled when the held state must change. SetEnabled then adds or removes the
 * aim entity in the current Level. CreateAimEntity picks the aim type: lemon if either button
 * holds Lemon, otherwise by the portal controls setting.
 */
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;
internal class WeaponController {
    public static void Load() {
        // With no session there is nothing to derive, and WeaponLoaded keeps its old value.
        if (BelveRelModule.Instance.Session is null) return;
        // WeaponLoaded is true when either button has an action other than Nothing, e.g. Nothing
        // on left and PortalRed on right gives true.
        BelveRelModule.Instance.SaveData.WeaponLoaded = (BelveRelModule.Instance.Session.mouseActionL != MouseAction.Nothing)
        || (BelveRelModule.Instance.Session.mouseActionR != MouseAction.Nothing);
    }
    /// <summary>
    /// True when either button is set to PortalBlue. The check reads Session without a null test.
    /// </summary>
    public static bool isPlayerCanCreateBluePortals() {
        return (BelveRelModule.Instance.Session.mouseActionL == MouseAction.PortalBlue)
        || (BelveRelModule.Instance.Session.mouseActionR == MouseAction.PortalBlue);
    }
    public static bool isPlayerCanCreateRedPortals() {
        return (BelveRelModule.Instance.Session.mouseActionL == MouseAction.PortalRed)
        || (BelveRelModule.Instance.Session.mouseActionR == MouseAction.PortalRed);
    }
    /// <summary>
    /// Enabling runs whenever WeaponLoaded was false, even if both actions given are Nothing.
    /// </summary>
    public static void SetWeapon(MouseAction action_left, MouseAction action_right) {
        BelveRelModule.Instance.Session.mouseActionL = action_left;
        BelveRelModule.Instance.Session.mouseActionR = action_right;
        if (!BelveRelModule.Instance.SaveData.WeaponLoaded) SetEnabled(true);
    }
    public static void ClearWeapon() {
        BelveRelModule.Instance.Session.mouseActionL = MouseAction.Nothing;
        BelveRelModule.Instance.Session.mouseActionR = MouseAction.Nothing;
        if (BelveRelModule.Instance.SaveData.WeaponLoaded) SetEnabled(false);
    }
    public static void SetEnabled(bool value) {
        // Returns early when the state is unchanged, so repeated calls do not add or remove aim
        // entities.
        if (BelveRelModule.Instance.SaveData.WeaponLoaded == value) return;
        // The saved flag changes before the scene check, so it updates even when the current scene
        // is not a Level.
        BelveRelModule.Instance.SaveData.WeaponLoaded = value;
        Level level;
        if (Engine.Scene is not Level) return;
        level = (Level)Engine.Scene;
        PortalAimEntity entity = level.Entities.FindFirst<PortalAimEntity>();
        // An aim entity is added only when none exists, and removed only when one does.
        if (value && entity is null) {
            CreateAimEntity(level);
        } else if (!value && entity is not null) {
            entity.RemoveSelf();
        }
    }
    public static void CreateAimEntity(Level level) {
        // All existing aim entities go first, so at most one is left after this call.
        foreach (PortalAimEntity entity in level.Entities.FindAll<PortalAimEntity>()) {
            entity.RemoveSelf();
        }
        // Lemon on either button takes precedence over the controls setting.
        if (BelveRelModule.Instance.Session.mouseActionL == MouseAction.Lemon || BelveRelModule.Instance.Session.mouseActionR == MouseAction.Lemon) {
            level.Add(new PortalLemonAimEntity());
            return;
        }
        // A PortalControls value other than Controller or Mouse adds no aim entity.
        switch (BelveRelModule.Settings.PortalControls) {
            case PortalSettings_Controls.Controller:
                level.Add(new PortalControllerAimEntity());
                break;
            case PortalSettings_Controls.Mouse:
                level.Add(new PortalMouseAimEntity());
                break;
        }
    }
    public static MouseAction GetMouseAction(bool is_left_mousebutton) {
        // true returns the left button's action, false the right one's.
        return is_left_mousebutton ? BelveRelModule.Instance.Session.mouseActionL : BelveRelModule.Instance.Session.mouseActionR;
    }
}
