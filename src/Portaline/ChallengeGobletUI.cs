/*
 * HUD popup for a challenge goblet. SetVisible from the goblet flips is_visible, and Update grows
 * or shrinks width toward width_max while following the goblet's screen position. Render draws the
 * box, and draws the record details only once the box is fully open.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

/// <summary>
/// 这是放在背门房奖杯上用于显示奖杯显示情况的窗口UI。
/// </summary>
internal class ChallengeGobletUI : Entity
{
	private Level level;
	/// <summary>
	/// UI基点位置
	/// </summary>
	private Vector2 location;
	private Vector2 position_center;
	private StatisticLeastPortals stat;
	private string id;
	private int width_max;
	private int height;
	private float width;
	private bool is_visible;

	public ChallengeGobletUI(Vector2 location, string id, int width, int height)
	{
		this.location = location;
		this.id = id;
		this.width = 0;
		this.width_max = width;
		this.height = height;
		this.stat = PortalStatisticController.GetLeastPortalsOnID(id);
		Tag = (int)Tags.HUD;
	}
	public override void Awake(Scene scene)
	{
		base.Awake(scene);
		level = scene as Level;
	}
	public override void Update()
	{
		base.Update();
		if (is_visible && width < width_max){
			// Opens at 1200 and closes at 1800 units per second. At 60 fps a 500-wide box goes
			// from 20 to full in about 24 frames, and the last step can overshoot width_max or
			// drop below zero.
			width += 1200f * Engine.DeltaTime;
		} else if (!is_visible && width > 0){
			width -= 1800f * Engine.DeltaTime;
		}
		if (is_visible)
		position_center = Methods.PositionToMouseCoords(level, location) + new Vector2(0, -height + 40);
	}
	public void SetVisible(bool value)
	{
		if (is_visible == value) return;
		// Reopening from hidden restarts at 20, even if a shrinking box was still wider.
		if (!is_visible) width = 20;
		is_visible = value;
	}

	public override void Render()
	{
		if (level.Paused) return;
		if (width > 0f){
			Draw.Rect(position_center - new Vector2(width / 2, height / 2), width, height, Color.White);
			MTexture texture = GFX.Gui["Evidence02/celestris/windowBackground"];
			texture.Draw(position_center - new Vector2(width / 2, height / 2), 
				Vector2.Zero,
				Color.White,
				new Vector2(1f * width / texture.Width, 1f * height / texture.Height)
			);
			Draw.HollowRect(position_center - new Vector2(width / 2, height / 2), width, height, Color.Black);
		}
		if (width >= width_max){
			stat.RenderGobletUI(position_center.X, position_center.Y);
		}
	}
}
