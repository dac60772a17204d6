using Celeste.Mod.BelveRel.Portaline;
using Microsoft.Xna.Framework;
using Monocle;
using static System.Reflection.BindingFlags;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Events for a scripted dance sequence; the names state what each one drives.
    /// </summary>
    public enum DanceEventsEnum
    {
        MoveCU, MoveCD, MoveCL, MoveCR,
        MoveGU, MoveGD, MoveGL, MoveGR,
        StartMusic, TextboxCurly, TextboxGuy, TextboxGold, TextboxDisable,
        CameraLocked, CameraLeft, CameraRight, CameraCurly, CameraGold,
        CurlyChaotic, BackgroundSpeed, DiscoBallRotateSpeed,
        Background, Foreground, StarGenerator, Projector,
        Flashbang, PlatformFigures, EnableAll,
        Finish, DebugDie, Nothing
    }
    /// <summary>
    /// Conditions checked over a region about cubes, portals, the player, turrets and doors.
    /// </summary>
    public enum CheeseConditionEnum
    {
        CubeInside, NoCubesInside, NoCubesOnLeft, NoCubesOnRight, PortalInside,
        NoPortalsInside, NoPortalsOutside, NoPortalsOnLeft,
        NoPortalsOnRight, PlayerInside, PlayerOnLeft, PlayerOnRight, PlayerLeftOnClosedDoor, PlayerRightOnClosedDoor,
        TurretLeftOnClosedDoor, TurretRightOnClosedDoor, TurretCompanionInside, PlayerHoldCubeInside,
        AllDoorsClosed, OneCubeInside, ActiveBounceWallInside, CheckEnterTriggerSkipped,
        CheckEnterTriggerActivated, CheckGlassBreakedTrigger
    }
    /// <summary>
    /// Outcome of a bullet hitting something.
    /// </summary>
    public enum BulletCollideResult { Nothing, Destroy, CreatePortal }
    enum EntityTypeEnum
    {
        None, Maddy, Baddy, DashRefill, DashRefillTwo, Strawberry, Key, Seeker,
        BoosterBlue, BoosterRed, Kevin, Bumper, BadelineBoss, BadelineChaser, BadelineBoost,
        Jelly, Fish, Lightbox, Lightwall, Cube, Turret, PortalDoor, Cat
    }
    // Duplicates of BulletTypeEnum and BulletBehaviourEnum: the BossShot.cs copies are the ones built.
#if BELVEREL_DUPLICATE_ENUMS
    enum BulletTypeEnum
    {
        Red, Violet, Blue, Yellow, Green, White,
        ArrowRed, ArrowViolet, ArrowBlue, ArrowGreen, ArrowYellow, ArrowWhite,
        StarRed, StarOrange, StarYellow, StarGreen, StarLightBlue, StarBlue, StarViolet, StarWhite,
        StarSmallRed, StarSmallOrange, StarSmallYellow, StarSmallGreen, StarSmallLightBlue, StarSmallBlue, StarSmallViolet, StarSmallWhite,
        StarBigBlue, StarBigOrange, StarBigGreen, HeartRed, HeartOrange, HeartYellow,
        HeartGreen, HeartLightBlue, HeartBlue, HeartViolet, HeartWhite,
        PointerRed, PointerGreen, PointerBlue, PointerViolet,
        DoubleWhite, DoubleTWhite, DoubleBlue
    }
    enum BulletBehaviourEnum { Nothing, RotateConst, RotateSpeed }
#endif
    enum DirectionEnum { Left, Right, Up, Down }
    enum BlockVisual { Normal, Alien, None, Borders, Default }
    enum BadelinePowersEnum { Nothing, Shoot, ShootMassive, BreakFigures, Aim }
    /// <summary>
    /// Colour choices for puzzle figures.
    /// </summary>
    enum FigureColorEnum { Red, Orange, Yellow, Green, RoyalBlue, DarkBlue, DarkViolet, White, WhiteFull, Gray }
}
