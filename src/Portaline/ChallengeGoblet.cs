/*
 * Places a goblet that shows the least-portals record stored for its roomID, and opens a popup
 * while the player stands near it. On Awake it reloads portal statistics from the session and
 * removes itself if there is no visible record. Otherwise it picks one of five textures by trophy
 * count and adds a ChallengeGobletUI. Each Update then sets that popup's visibility from a fixed
 * overlap box.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/ChallengeGoblet")]
internal class ChallengeGoblet : Entity
{
	private string id;
	private Player player;
	private ChallengeGobletUI ui;
	private StatisticLeastPortals stat;
	private MTexture texture;
	private Rectangle rect;
	public ChallengeGoblet(EntityData data, Vector2 offset) : base(data.Position + offset)
	{
		id = data.Attr("roomID", "");
	}
	public override void Awake(Scene scene)
	{
		base.Awake(scene);
		Level level = scene as Level;
		player = level.Tracker.GetEntity<Player>();
		// A larger Depth draws further back, so the goblet stays behind the player.
		if (player != null && Depth < player.Depth + 1)
		{
			Depth = player.Depth + 1;
		}
		PortalStatisticController.LoadFromSession(level.Session);
		stat = PortalStatisticController.GetLeastPortalsOnID(id);
		if (stat == null || !stat.isVisible) { RemoveSelf(); return; }
		string[] str = new string[5]{"empty00", "bronze00", "silver00", "golden00", "platinum00"};
		texture = GFX.Game["Evidence02/objects_portal/challenge_goblet/" + str[stat.GetCountTrophies("")]];
		level.Add(ui = new ChallengeGobletUI(Center, 
			id, stat.isPlatinum ? 560 : 500, 240
		));
		// A 12×32 box reaching 6 px either side of Left and 16 px above and below Top.
		rect = new((int)Left - 6, (int)Top - 16, 12, 32);
	}

	public override void Update()
	{
		base.Update();
		// While the player is dead, the popup keeps its last visibility.
		if (player != null && ui != null && !player.Dead){
			ui.SetVisible(player.CollideRect(rect));
		}
	}
	public override void Render()
	{
		base.Render();
		texture.DrawCentered(Center);
	}
}
