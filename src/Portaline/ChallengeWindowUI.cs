/*
 * HUD entity that draws two centered text lines at level positions given to SetName: a name at
 * full scale and a description at 0.6. It draws nothing while the game is paused.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;

internal class ChallengeWindowUI : Entity
{
	private Level level;
	private Vector2 v1;
	private Vector2 v2;
	private string name;
	private string desc;

	public ChallengeWindowUI()
	{
		Tag = (int)Tags.HUD;
	}
	public override void Added(Scene scene)
	{
		base.Added(scene);
		level = scene as Level;
	}
	public void SetName(Vector2 v1, string name, Vector2 v2, string desc)
	{
		this.v1 = v1;
		this.v2 = v2;
		this.name = name;
		this.desc = desc;
	}
	public override void Render()
	{
		if (level.Paused) return;
		base.Render();
		DrawText(v1, name);
		DrawText(v2, desc, 0.6f);
	}
	public void DrawText(Vector2 center, string text, float scale = 1f)
	{
		ActiveFont.Draw(text, Methods.PositionToMouseCoords(level, center), new Vector2(0.5f), new Vector2(scale), Color.White);
	}
}
