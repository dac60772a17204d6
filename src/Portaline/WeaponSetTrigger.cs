/*
 * Gives the player a weapon when they enter. The left and right click actions are parsed once from
 * the map's strings when the trigger is built. On entry it sets the weapon, stores whether
 * grabbing is disabled in the session, and removes itself.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/WeaponSetTrigger")]
class WeaponSetTrigger : Trigger
{
    private MouseAction mouseActionLeft;
	private MouseAction mouseActionRight;
	private bool is_disable_grabbing;
    public WeaponSetTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
		mouseActionLeft = PortalController.GetMouseActionFromString(data.Attr("leftClick", ""));
		mouseActionRight = PortalController.GetMouseActionFromString(data.Attr("rightClick", ""));
		// Defaults to true, so grabbing is disabled unless the map sets it to false.
		is_disable_grabbing = data.Bool("disableGrabbing", true);
    }
    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
		// SetWeapon already adds the aim entity when no weapon was loaded; a second one would fire twice.
		bool was_loaded = BelveRelModule.Instance.SaveData.WeaponLoaded;
		WeaponController.SetWeapon(mouseActionLeft, mouseActionRight);
		if (was_loaded) WeaponController.CreateAimEntity(player.SceneAs<Level>());
		BelveRelModule.Instance.Session.mouseActionDisableGrabbing = is_disable_grabbing;
        RemoveSelf();
    }
}
