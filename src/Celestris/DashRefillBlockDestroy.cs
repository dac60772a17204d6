/*
 * Implements a refill crystal that hands out block-destroying charges instead of behaving like a
 * plain refill. Touching it refills the player, writes its charge count into the static
 * count_dashes, and starts Refill's own collect coroutine through reflection. Tetris blocks read
 * that static counter through HasDashes and consume it with DecreaseDashCount when dashed into. A
 * Player.Update hook, attached once by the first instance added, draws a rainbow trail behind the
 * player while any charge is left. The counter, trail timer and hue are static, so every instance
 * in every room shares them until Clear resets them.
 */
using System;
using System.Reflection;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste;
using Celeste.Mod.Entities;
using FMOD.Studio;
using MonoMod.Utils;

namespace Celeste.Mod.BelveRel.Celestris
{
    [CustomEntity("BelveRel/DashRefillBlockDestroy")]
  internal class DashRefillBlockDestroy : Refill
	{
        /// <summary>
        /// Handle to Refill's non-public RefillRoutine, invoked in onPlayer so the base collect
        /// animation and respawn still run after the collider callback has been replaced.
        /// </summary>
        private static MethodInfo refillRoutine = typeof(Refill).GetMethod("RefillRoutine", BindingFlags.Instance | BindingFlags.NonPublic);

        // refill vars
        private Level level;
        private DynData<Refill> dynData;
        private float respawn_time;
        /// <summary>
        /// 2 when twoDash is set, otherwise 1; this is both the number of charges handed out and
        /// the minimum dash count given to the player.
        /// </summary>
        private int cnt_dashes;
        private bool is_show_respawn_time;

        // block destroyer vars
        static private int count_dashes = 0;
        /// <summary>
        /// Seconds since the last trail image; it is reset each time one is added.
        /// </summary>
        static private float timer_blockdestr = 0f;
        /// <summary>
        /// Trail hue in degrees, kept in the range 0 to 360.
        /// </summary>
        static private float hsv_blockdestr = 0f;
        /// <summary>
        /// Static so that the Player.Update hook is attached only once, however many instances are
        /// added.
        /// </summary>
        static private bool is_loaded = false;

        public DashRefillBlockDestroy( EntityData data, Vector2 offset ) : base( data, offset )
        {
            this.respawn_time = data.Float( "respawnTime", 1.5f );
            this.cnt_dashes = data.Bool( "twoDash", false ) ? 2 : 1;
            this.is_show_respawn_time = data.Bool( "showRespawnTime", false );

            // Replaces the base Refill's collect handler, so onPlayer decides when the crystal can
            // be taken.
            Get<PlayerCollider>().OnCollide = onPlayer;
        }

        public override void Added( Scene scene )
        {
            base.Added( scene );

            level = scene as Level;

            if ( is_loaded == false ) { Load(); is_loaded = true; }	

            this.dynData = new DynData<Refill>( this );
            // Refill keeps its sprite in a private field, so it is fetched through DynData and
            // redirected to this entity's own idle animation.
            Sprite sprite = this.dynData.Get<Sprite>( "sprite" );
            string   subpath = ( this.cnt_dashes == 2 ) ? "dashrefill_blockdestroy_two" : "dashrefill_blockdestroy";
            sprite.Path = "Evidence02/objects_mitaro/" + subpath + "/";
            sprite.AddLoop( "idleDef", "idle", 0.1f );
            sprite.Play( "idleDef", false, false );
        }

        public override void Update()
        {
            // All of Refill's per-frame behaviour is skipped while the entity itself is not
            // Visible.
            if ( this.Visible ) base.Update();
        }

        private void onPlayer( Player player )
        {
            // The crystal is taken only if it would raise the shared charge count. For example,
            // with 1 charge left a two-dash crystal is taken, but a one-dash crystal is not.
            if ( DashRefillBlockDestroy.count_dashes < this.cnt_dashes )
            {
                player.RefillDash();
                player.RefillStamina();

                // Raises the player to at least this crystal's dash count, even above what
                // RefillDash gives.
                if ( player.Dashes < this.cnt_dashes ) player.Dashes = this.cnt_dashes;

                Audio.Play( "event:/game/general/diamond_touch", Position );
                Input.Rumble( RumbleStrength.Medium, RumbleLength.Medium );
                GameController.CheckInflationEntity( "OnDashRefill" );
                this.Collidable = false;

                // Sets the count rather than adding to it, so touching a one-dash crystal with 0
                // charges leaves exactly 1.
                DashRefillBlockDestroy.SetDashCount( this.cnt_dashes );
                // Overwrites Refill's private respawn timer with this crystal's own respawn time
                // before the coroutine starts.
                this.dynData[ "respawnTimer" ] = respawn_time;
                Add( new Coroutine( (IEnumerator)refillRoutine.Invoke( this, new object[] { player } ) ) );
            }
        }

        public override void Render()
        {
            base.Render();

            // Convert.ToInt32 rounds to the nearest whole number with ties going to even, so 1.5
            // shows as 2, and 0.5 or 0.4 give 0, which hides the number.
            if ( this.is_show_respawn_time && Convert.ToInt32( this.dynData[ "respawnTimer" ] ) > 0 )
            {
                string text = Convert.ToInt32( this.dynData[ "respawnTimer" ] ).ToString();
                // Shifts the text left by 2 pixels per character and down by 4 from the crystal's
                // position.
                Methods.DrawText( Position + new Vector2( -2*text.Length, 4 ), text, Color.White );
            }
        }


        // BLOCK DESTROYER SECTION
        static private void Load()
        {
            On.Celeste.Player.Update += onPlayerUpdate;
        }

        public static void Clear()
        {
            // The hue is left as it is, so the next trail continues from the current color.
            DashRefillBlockDestroy.count_dashes = 0;
            DashRefillBlockDestroy.timer_blockdestr = 0f;
        }

        public static bool HasDashes()
        {
            return DashRefillBlockDestroy.count_dashes > 0;
        }

        public static void SetDashCount( int val )
        {
            DashRefillBlockDestroy.count_dashes = val;
        }

        public static void DecreaseDashCount( int val = 1 )
        {
            DashRefillBlockDestroy.count_dashes -= val;
        }

        static private void onPlayerUpdate(On.Celeste.Player.orig_Update orig, Player self)
        {
            orig( self );

            if ( DashRefillBlockDestroy.count_dashes > 0 )
            {
                // At 720 degrees per second the hue completes a full cycle every half second; at
                // 60 fps each frame adds 12 degrees.
                DashRefillBlockDestroy.hsv_blockdestr += 720f*Engine.DeltaTime;
                if ( DashRefillBlockDestroy.hsv_blockdestr > 360f ) DashRefillBlockDestroy.hsv_blockdestr -= 360f;

                DashRefillBlockDestroy.timer_blockdestr += Engine.DeltaTime;
                // With one charge a trail image is added about every 0.05 s; with two or more
                // charges one is added every frame.
                if ( DashRefillBlockDestroy.timer_blockdestr >= 0.05f || DashRefillBlockDestroy.count_dashes >= 2 )
                {
                    DashRefillBlockDestroy.timer_blockdestr = 0f;

                    TrailManager.Add( self, Methods.GetColorHSV( DashRefillBlockDestroy.hsv_blockdestr ), 1f );
                }
            }
        }
    }
}
