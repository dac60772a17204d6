using Monocle;

using System;

namespace Celeste.Mod.BelveRel;

/// <summary>
/// Central list of FMOD event paths and helpers that play them. Paths are matched by exact string,
/// so renaming an event in a bank means editing the matching constant or array entry here.
/// </summary>
class SoundController
{
    public const string ERROR = "event:/mitaro/error";
    public const string AIRHORN = "event:/mitaro/meme_airhorn";

    public const string ARKANOID_START = "event:/mitaro/arkanoid_start";
    public const string ARKANOID_LAUNCH = "event:/mitaro/arkanoid_launch";
    public const string ARKANOID_BOARD = "event:/mitaro/arkanoid_board";
    public const string ARKANOID_BLOCK = "event:/mitaro/arkanoid_block";
    public const string ARKANOID_BPITCH = "event:/mitaro/arkanoid_block2";

    public const string HK_MARMU_START = "event:/hk/marmu_start";
    public const string HK_MARMU_END = "event:/hk/marmu_end";
    public const string HK_MARMU_MOMOMOMOMO = "event:/mitaro/marmu_momomomomo";

    public const string HK_RADIANCE_SWORD = "event:/mitaro/radiance_sword";
    public const string HK_RADIANCE_BULLET = "event:/mitaro/radiance_bullet";
    public const string HK_RADIANCE_WAVE = "event:/mitaro/radiance_wave";
    public const string HK_RADIANCE_WAVE2 = "event:/mitaro/radiance_wave_quiet";
    public const string HK_RADIANCE_HIT = "event:/mitaro/radiance_hit";
    public const string HK_RADIANCE_HIT_FINAL = "event:/mitaro/radiance_final_hit";


    public const string SHOT_STANDART = "event:/mitaro/baddy_shot_standart";

    public const string TOUHOU_CAUTION = "event:/mitaro/th_caution";
    public const string TOUHOU_TIMER = "event:/mitaro/th_timer";
    public const string TOUHOU_TAN0 = "event:/mitaro/th_tan00";
    public const string TOUHOU_TAN1 = "event:/mitaro/th_tan01";
    public const string TOUHOU_TAN2 = "event:/mitaro/th_tan02";
    public const string TOUHOU_POWERUP = "event:/mitaro/th_powerup";
    public const string TOUHOU_TWINKLE = "event:/mitaro/th_twinkle";

    public const string LENEN_WARNING = "event:/mitaro/th_warning";
    public const string LENEN_WARNING_LOWER = "event:/mitaro/th_warning_lower";

    public const string WEAPON_PORTAL_SHOOT_RED = "event:/portal/portals/shootRed";
    public const string WEAPON_PORTAL_SHOOT_BLUE = "event:/portal/portals/shootBlue";
    public const string WEAPON_PORTAL_SHOOT_SPLAT = "event:/portal/portals/shootSplat";

    public const string BULLET_COLLIDE_SPLAT1 = "event:/portal/GelSplat1";
    public const string BULLET_COLLIDE_SPLAT2 = "event:/portal/GelSplat2";
    public const string BULLET_COLLIDE_SPLAT3 = "event:/portal/GelSplat3";

    public const string PORTAL_OPEN_BLUE = "event:/portal/portals/open1";
    public const string PORTAL_OPEN_RED = "event:/portal/portals/open2";
    public const string PORTAL_CLOSE_BLUE = "event:/portal/portals/close1";
    public const string PORTAL_CLOSE_RED = "event:/portal/portals/close2";
    public const string PORTAL_DISSECT = "event:/portal/portals/dissect";

    /// <summary>
    /// These paths contain spaces. They must match the bank's event names character for character.
    /// </summary>
    public const string BUTTON_STEP = "event:/portal/Button Leg";
    public const string BUTTON_PUSH = "event:/portal/Button Arm";
    public const string BUTTON_TICK = "event:/portal/Button TickTock";
    public const string BUTTON_ERROR = "event:/portal/Button Error";

    public const string PELLET_CHARGE = "event:/portal/pellet/energy_charging";

    /// <summary>
    /// The same two paths also appear in MASS_PELLET_START. Change both places together or the
    /// single and random plays will drift apart.
    /// </summary>
    public const string PELLET_START1 = "event:/portal/pellet/energy_start1";
    public const string PELLET_START2 = "event:/portal/pellet/energy_start2";

    public const string PELLET_BOUNCE1 = "event:/portal/pellet/energy_bounce1";
    public const string PELLET_BOUNCE2 = "event:/portal/pellet/energy_bounce2";

    /// <summary>
    /// These are duplicated in MASS_PELLET_EXPLODE, in the same order.
    /// </summary>
    public const string PELLET_EXPLODE1 = "event:/portal/pellet/energy_disintegrate4";
    public const string PELLET_EXPLODE2 = "event:/portal/pellet/energy_disintegrate5";
    public const string PELLET_EXPLODE3 = "event:/portal/pellet/energy_sing_explosion2";

    public const string PELLET_LOOP = "event:/portal/pellet/energy_loop4";

    public const string ENTITY_DOOR_OPEN = "event:/portal/Door Open";
    public const string ENTITY_DOOR_CLOSE = "event:/portal/Door Close";

    public const string ENTITY_LIFT_START = "event:/portal/Lift Move";
    public const string ENTITY_LIFT_CLOSE = "event:/portal/Lift Close";

    public const string ENTITY_PLATFORM_MOVE1 = "event:/portal/MP Move";
    public const string ENTITY_PLATFORM_MOVE2 = "event:/portal/MP Move02";

    /// <summary>
    /// This path points into the base game's event tree, not the add-on's portal or mitaro banks.
    /// </summary>
    public const string ENTITY_FIELD_BOUNCE = "event:/char/badeline/boss_hug";

    public const string CHANGE_WEAPON = "event:/portal/player/changeweapon";

    public const string TURRET_ALARM = "event:/portal/turrets/alarm";
    public const string TURRET_ALERT = "event:/portal/turrets/alert";

    #region TurretSounds


    /// <summary>
    /// The sound arrays are shared by reference. Changing an element changes the pick for every
    /// caller of PlaySound.
    /// </summary>
    public static string[] MASS_TURRET_SHOOT = { "event:/portal/turrets/normal_fire1", "event:/portal/turrets/normal_fire2", "event:/portal/turrets/normal_fire3" };

    public static string[] MASS_VOICE_TURRET_ACTIVE =

    { "event:/portal/turrets/voice/turret_active_1",
      "event:/portal/turrets/voice/turret_active_2",
      "event:/portal/turrets/voice/turret_active_5",
      "event:/portal/turrets/voice/turret_active_7",
      "event:/portal/turrets/voice/turret_active_8" };

    public static string[] MASS_VOICE_TURRET_AUTOSEARCH =

    { "event:/portal/turrets/voice/turret_autosearch_2",
      "event:/portal/turrets/voice/turret_autosearch_4",
      "event:/portal/turrets/voice/turret_autosearch_5" };

    public static string[] MASS_VOICE_TURRET_DEPLOY =

    { "event:/portal/turrets/voice/turret_deploy_5",
      "event:/portal/turrets/voice/turret_deploy_6" };

    public static string[] MASS_VOICE_TURRET_DISABLED =

    { "event:/portal/turrets/voice/turret_disabled_2",
      "event:/portal/turrets/voice/turret_disabled_3",
      "event:/portal/turrets/voice/turret_disabled_5",
      "event:/portal/turrets/voice/turret_disabled_6",
      "event:/portal/turrets/voice/turret_disabled_7" };

    /// <summary>
    /// A one-entry set works with PlaySound: Next(0, 1) always returns 0, so this event always
    /// plays.
    /// </summary>
    public static string[] MASS_VOICE_TURRET_FIZZLER =

    { "event:/portal/turrets/voice/turret_fizzler_1" };

    public static string[] MASS_VOICE_TURRET_PICKUP =

    { "event:/portal/turrets/voice/turret_pickup_1",
      "event:/portal/turrets/voice/turret_pickup_3",
      "event:/portal/turrets/voice/turret_pickup_6",
      "event:/portal/turrets/voice/turret_pickup_8",
      "event:/portal/turrets/voice/turret_pickup_9",
      "event:/portal/turrets/voice/turret_pickup_10" };

    public static string[] MASS_VOICE_TURRET_RETIRE =

    { "event:/portal/turrets/voice/turret_retire_1",
      "event:/portal/turrets/voice/turret_retire_2",
      "event:/portal/turrets/voice/turret_retire_5" };

    public static string[] MASS_VOICE_TURRET_SEARCH =

   { "event:/portal/turrets/voice/turret_search_1",
      "event:/portal/turrets/voice/turret_search_2",
      "event:/portal/turrets/voice/turret_search_4" };

    public static string[] MASS_VOICE_TURRET_TIPPED =

    { "event:/portal/turrets/voice/turret_tipped_1",
      "event:/portal/turrets/voice/turret_tipped_2",
      "event:/portal/turrets/voice/turret_tipped_3",
      "event:/portal/turrets/voice/turret_tipped_4",
      "event:/portal/turrets/voice/turret_tipped_5",
      "event:/portal/turrets/voice/turret_tipped_6" };
    #endregion

    #region CompanionTurret
    /// <summary>
    /// Companion sets reuse paths from the sets above and add a few of their own, such as
    /// turret_pickup_2 and turret_pickup_7. Each set is read independently, so an overlap between
    /// sets has no effect.
    /// </summary>
    public static string[] MASS_VOICE_TURRET_COMPANION_PLAYERLOST =

    { "event:/portal/turrets/voice/turret_autosearch_5",
      "event:/portal/turrets/voice/turret_pickup_1",
      "event:/portal/turrets/voice/turret_pickup_2",
      "event:/portal/turrets/voice/turret_pickup_7",
      "event:/portal/turrets/voice/turret_pickup_9",
      "event:/portal/turrets/voice/turret_search_1",
      "event:/portal/turrets/voice/turret_search_4" };


    public static string[] MASS_VOICE_TURRET_COMPANION_PLAYERFOUND =

    { "event:/portal/turrets/voice/turret_active_1",
      "event:/portal/turrets/voice/turret_active_7",
      "event:/portal/turrets/voice/turret_active_8" };

    public static string[] MASS_VOICE_TURRET_COMPANION_PICKUP =

    { "event:/portal/turrets/voice/turret_active_5",
      "event:/portal/turrets/voice/turret_deploy_5" };

    public static string[] MASS_VOICE_TURRET_COMPANION_FLOORBONK =

    { "event:/portal/turrets/voice/turret_shotbylaser01",
      "event:/portal/turrets/voice/turret_shotbylaser02",
      "event:/portal/turrets/voice/turret_shotbylaser03" };

    public static string[] MASS_VOICE_TURRET_COMPANION_BIGBONK =

    { "event:/portal/turrets/voice/turret_shotbylaser07" };

    public static string[] MASS_VOICE_TURRET_COMPANION_GLASSSHOOT =

    { "event:/portal/turrets/voice/turret_active_2" };

    public static string[] MASS_VOICE_TURRET_COMPANION_DIE =

    { "event:/portal/turrets/voice/turret_disabled_5", "event:/portal/turrets/voice/turret_disabled_6",
      "event:/portal/turrets/voice/turret_disabled_7", "event:/portal/turrets/voice/turret_retire_1",
      "event:/portal/turrets/voice/turret_tipped_4" };
    #endregion

    public static string[] MASS_PELLET_START =

    { "event:/portal/pellet/energy_start1",
      "event:/portal/pellet/energy_start2" };

    public static string[] MASS_PELLET_BOUNCE =

    { "event:/portal/pellet/energy_bounce1",
      "event:/portal/pellet/energy_bounce2" };

    public static string[] MASS_PELLET_EXPLODE =

    { "event:/portal/pellet/energy_disintegrate4",
      "event:/portal/pellet/energy_disintegrate5",
      "event:/portal/pellet/energy_sing_explosion2" };

    public static string[] MASS_CUBE_CLANK_SOFT =

    { "event:/portal/cubes/metal_box_impact_soft1",
      "event:/portal/cubes/metal_box_impact_soft2",
      "event:/portal/cubes/metal_box_impact_soft3" };

    public static string[] MASS_CUBE_CLANK_HARD =

    { "event:/portal/cubes/metal_box_impact_hard1",
      "event:/portal/cubes/metal_box_impact_hard2",
      "event:/portal/cubes/metal_box_impact_hard3" };

    public static string[] MASS_CUBE_CLANK_BULLET =

    { "event:/portal/cubes/metal_box_impact_bullet1",
      "event:/portal/cubes/metal_box_impact_bullet2",
      "event:/portal/cubes/metal_box_impact_bullet3" };

    public static string[] MASS_HK_MARMU_VOICE =
    { "event:/hk/marmu_voice1",
    "event:/hk/marmu_voice2",
    "event:/hk/marmu_voice3",
    "event:/hk/marmu_voice4",
    "event:/hk/marmu_voice5"};



    /// <summary>
    /// Picks one entry uniformly at random and plays it. The upper bound of Next is exclusive, so
    /// for 5 entries the index is 0 to 4. An empty array makes Next(0, 0) return 0, and indexing
    /// element 0 then throws. A null array throws before anything plays. Each call advances the
    /// shared Calc.Random sequence.
    /// </summary>
    public static void PlaySound(string[] mass_sounds)
    {
        
        // global:: resolves Celeste from the root namespace, so a nested Celeste or Audio name
        // cannot capture the call.
        global::Celeste.Audio.Play(mass_sounds[Calc.Random.Next(0, mass_sounds.Length)]);
    }

    /// <summary>
    /// Only the entity's centre is tested. An entity that is half on screen with its centre outside
    /// the view stays silent. Null level or entity throws.
    /// </summary>
    public static void PlaySoundIfInsideCamera(Level level, Entity entity, string sound)
    {
        if (level.InsideCamera(entity.Center))
        {
            global::Celeste.Audio.Play(sound);
        }
    }

    /// <summary>
    /// The test runs before the random pick, so an off-screen call leaves Calc.Random untouched.
    /// </summary>
    public static void PlaySoundIfInsideCamera(Level level, Entity entity, string[] mass_sounds)
    {
        if (level.InsideCamera(entity.Center))
        {
            PlaySound(mass_sounds);
        }
    }

    /// <summary>
    /// Plays one of five base-game freakout lines. The array is rebuilt on every call and is not
    /// visible to other code.
    /// </summary>
    public static void PlaySoundFreakout()
    {
        string[] mass_sounds_freakout = {
            "event:/game/06_reflection/badeline_freakout_1",
            "event:/game/06_reflection/badeline_freakout_2",
            "event:/game/06_reflection/badeline_freakout_3",
            "event:/game/06_reflection/badeline_freakout_4",
            "event:/game/06_reflection/badeline_freakout_5"
        };

        global::Celeste.Audio.Play(
                    mass_sounds_freakout[Calc.Random.Next(0, mass_sounds_freakout.Length)]);
    }

    public static void KeyboardTypeSound()
    {
        // Next(1, 4) yields 1, 2 or 3, giving keyboardType1 to keyboardType3. A fourth variant
        // would need the bound raised to 5.
        global::Celeste.Audio.Play("event:/mitaro/keyboardType" + Calc.Random.Next(1, 4));
    }
}
