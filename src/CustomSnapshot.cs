/*
 * Records a still image of a player (position, facing, animation frame and hair node positions),
 * or builds a sleeping pose at a given point. It redraws that image with its own tint, using the
 * textures under folderpath. Render uses the live player's sprite only to find which frame texture
 * the stored animation and frame index refer to.
 */
using Celeste;
using Monocle;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MonoMod.Cil;
using System.IO;


namespace Celeste.Mod.BelveRel
{
    class CustomSnapshot
    {
        private Vector2 position;
        private Vector2 scale;
        private List<Vector2> hair_nodes;
        private Color color, color_hair;
        private string folderpath, anim_id;
        private int frame;

        public CustomSnapshot(Player player, Color color, Color color_hair, string folderpath = "characters/player")
        {
            this.color = color;
            this.color_hair = color_hair;
            this.folderpath = folderpath;

            position = player.Position;
            scale = new Vector2(player.Facing == Facings.Left ? -1 : 1, 1);

            // An empty animation ID falls back to idle, so Render can still find an animation.
            anim_id = player.Sprite.CurrentAnimationID == "" ? "idle" : player.Sprite.CurrentAnimationID;
            frame = player.Sprite.CurrentAnimationFrame;

            hair_nodes = new List<Vector2>();
            foreach(var v in player.Hair.Nodes)
            {
                hair_nodes.Add(v);
            }
        }

        public CustomSnapshot(Vector2 pos, bool is_left, Color color, Color color_hair, string folderpath = "characters/player")
        {
            this.color = color;
            this.color_hair = color_hair;
            this.folderpath = folderpath;

            position = pos;
            scale = new Vector2(is_left ? -1 : 1, 1);

            anim_id = "sleep";
            frame = 0;

            hair_nodes = new List<Vector2>();
        }

        public void Render(Player player)
        {
            // Hair is drawn twice, first a black outline pass and then the tinted pass, and each
            // later node shrinks by 0.2: node 0 gets scale 1.2 then 1.0, and node 2 gets 0.8 then
            // 0.6.
            for (int i = 0; i < hair_nodes.Count; i++)
                GFX.Game[folderpath + "/hair00"].Draw(hair_nodes[i], new Vector2(5, 5), Color.Black, 1.2f - 0.2f * i);
            for (int i = 0; i < hair_nodes.Count; i++)
                GFX.Game[folderpath + "/hair00"].Draw(hair_nodes[i], new Vector2(5, 5), color_hair, 1f - 0.2f * i);

            if (!player.Sprite.Animations.ContainsKey(anim_id))
                return;

            MTexture frame_icon = player.Sprite.Animations[anim_id].Frames[frame];

            // Only the frame's file name is kept and joined to folderpath, so the snapshot draws
            // the texture with the same name from that folder. If that texture is missing, nothing
            // is drawn.
            string icon_path = folderpath + "/" + System.IO.Path.GetFileName(frame_icon.AtlasPath);
            if (GFX.Game.Has(icon_path))
                GFX.Game[icon_path].Draw(position, new Vector2(16, 32), color, scale);
        }
    }
}
