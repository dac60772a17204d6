// Stand-in for the DoonvHelper mod: this mod only asks whether it is loaded, so it holds nothing.
namespace Celeste.Mod.DoonvHelper
{
    /// <summary>Present so the host finds the mod beside it.</summary>
    public static class DoonvHelperModule { }
}
