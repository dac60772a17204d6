/*
 * Places a bird NPC 12 px lower than its map position and opens a hall-of-fame window while the
 * player stands in a 32×40 box above it. The window is built in the constructor from the entity's
 * room list and size attributes, and added to the level in Awake. Update passes the overlap result
 * to the window each frame until Activate(false) closes it and stops the updates.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Helpers;
using FMOD.Studio;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using MonoMod.Utils;
using MonoMod.RuntimeDetour;

namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/HallOfFameBird")]
    internal class HallOfFameBird : BirdNPC
    {
        Player player;
        Rectangle rect;
        HallOfFameUI ui;

        private bool is_active;

        public HallOfFameBird(EntityData data, Vector2 offset) : base(data, offset + new Vector2(0f, 12f))
        {
            is_active = true;
            // The box is taken from the collider after the base constructor has applied the 12 px
            // shift.
            rect = new Rectangle((int)Left - 16, (int)Top - 32, 32, 40);
            ui = new HallOfFameUI(Position, data.Attr("massRooms"), data.Int("windowWidth", 620), data.Int("windowHeight", 800), Color.FromNonPremultiplied(255, 245, 191, 255));
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            Level level = scene as Level;
            player = level.Tracker.GetEntity<Player>();
            level.Add(ui);
        }

        public override void Update()
        {
            base.Update();
            if(is_active && player != null && ui != null){
                ui.SetActive(player.CollideRect(rect));
            }
        }

        /// <summary>
        /// Turning the bird back on lets the next Update reopen the window if the player is inside
        /// the box.
        /// </summary>
        public void Activate(bool value){
            this.is_active = value;
            if(!this.is_active){
                ui.SetActive(false);
            }
        }

    }
}
