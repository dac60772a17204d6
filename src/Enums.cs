/*
 * Declares the option and state sets used by the mod's game logic: randomizer choice, game, turret
 * and pellet states, goals, finish events, figure shapes with their rotate and flip rules, and
 * input settings. No member has an explicit value, so each one's number is its position counting
 * from zero. Inserting or reordering members shifts every later number.
 */
namespace Celeste.Mod.BelveRel;

internal enum RandomizerEnum {
  Celeste,
  CSharp
}

/// <summary>
/// Normal is 0, so an unassigned field of this type starts as Normal.
/// </summary>
internal enum GameStateEnum {
  Normal,
  Win,
  Gameover,
  Paused
}

internal enum GameoverAction {
  SkillIssue,
  CarGameoverYeah,
  MassiveTurretAttack,
  Intro01,
  InflationDebt,
  Nothing
}

internal enum FigureMoveAction {
  Move,
  Ignore,
  Stop,
  SpawnNext,
}

internal enum FinalBlockState {
  Empty,
  Block,
  Ready,
  Electricified,
}

internal enum FigureRotateEnum {
  Normal,
  TwoDirs,
  TwoDirsOtherwise,
  NoRotate
}

internal enum FigureFlipEnum {
  None,
  Horizontal,
  Vertical,
  Both
}

internal enum GoalEnum {
  DestroyLines,
  DestroyLinesRequired,
  DestroyBlocks,
  DestroyBlocksRequired,
  FillBlocks,
  Points,
  Time,
  Endless,
  Nothing,
  DestroyLines2,
  DestroyLines3,
  DestroyLines4,
  DestroyLines5,
  DestroyLines6,
  FinalBattlePhase1,
  FinalBattlePhase2,
  DoorOpen,
  AlienTurrets,
  PortalPellets,
  HelpyBasket,
}

internal enum FinishEventEnum {
  GoToNextLevel,
  SpecialCutscene,
  CollectBerry,
  RevealBerry,
  CollectKey,
  RevealKey,
  BatteryDoorOpen,
  SendPortalSignal,
  Nothing
}

internal enum HoldableState {
  Normal,
  Holding,
  Attached,
  Dead,
  GoesToPlayer
}

/// <summary>
/// The numbers in member names are not their enum values. ArcFigure10 comes after ArcFigure16, and
/// Sixtamino01 after Sixtamino35. For example, FigureI is 0, Empty is 51, and Number0 through
/// Number9 run consecutively from 52 to 61, so Number7 minus Number0 gives 7. The last member,
/// Sixtamino32_NoRotate, is 96.
/// </summary>
internal enum FigureEnum {
  FigureI,
  FigureO,
  FigureT,
  FigureL,
  FigureJ,
  FigureZ,
  FigureS,
  Line3,
  Line2,
  Line1,
  PentaminoF,
  PentaminoI,
  PentaminoL,
  PentaminoN,
  PentaminoP,
  PentaminoT,
  PentaminoU,
  PentaminoV,
  PentaminoW,
  PentaminoX,
  PentaminoY,
  PentaminoZ,
  BrokenI,
  BrokenO,
  BrokenT,
  BrokenL,
  BrokenJ,
  BrokenZ,
  BrokenS,
  ArcFigure11,
  ArcFigure12,
  ArcFigure14,
  ArcFigure15,
  ArcFigure16,
  ArcFigure10,
  ArcFigure18,
  ArcFigure21,
  ArcFigure22,
  ArcFigure23,
  ArcFortified,
  ArcIndestructible,
  ArcSpaceInvader,
  ReversedJ,
  ReversedL,
  ReversedI,
  FigureJNoRotate,
  TriangleGreen,
  TriangleYellow,
  TriangleBlue,
  TriangleNoRotate,
  ReversedPentaminoEducation,
  Empty,
  Number0,
  Number1,
  Number2,
  Number3,
  Number4,
  Number5,
  Number6,
  Number7,
  Number8,
  Number9,
  Sixtamino06,
  Sixtamino07,
  Sixtamino08,
  Sixtamino09,
  Sixtamino15,
  Sixtamino16,
  Sixtamino17,
  Sixtamino20,
  Sixtamino21,
  Sixtamino22,
  Sixtamino24,
  Sixtamino28,
  Sixtamino30,
  Sixtamino32,
  Sixtamino33,
  Sixtamino35,
  Sixtamino01,
  Sixtamino02,
  Sixtamino03,
  Sixtamino04,
  Sixtamino05,
  Sixtamino10,
  Sixtamino11,
  Sixtamino12,
  Sixtamino13,
  Sixtamino14,
  Sixtamino18,
  Sixtamino19,
  Sixtamino23,
  Sixtamino25,
  Sixtamino26,
  Sixtamino27,
  Sixtamino29,
  Sixtamino31,
  Sixtamino34,
  Sixtamino32_NoRotate,
}

/// <summary>
/// From here on the enums are public rather than internal, so code outside this assembly can name
/// them.
/// </summary>
public enum TurretState {
  Normal,
  IFoundYou,
  IMissYou,
  Shot,
  BackToNormal,
  OnRelease,
  WaitAfterRelease,
  ShootBeforeDeactivating,
  Deactivating,
  AfterDeactivating
}

public enum PelletState {
  NoSignal,
  Waiting,
  Shoot,
  Catched
}

public enum PortalSettings_Controls {
  Controller,
  Mouse
}

public enum MouseAction {
  Nothing,
  PortalBlue,
  PortalRed,
  Lemon
}

/// <summary>
/// None is 0 and is therefore the default value of an uninitialized field of this type.
/// </summary>
public enum StatisticState {
  None,
  SaveData,
  Session,
}
