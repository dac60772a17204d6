// Stand-in for the game's start: loads the mod, a map file and an input script, and runs frames.
namespace Celeste.Mod.Host
{
    public static class HostRunner
    {
        public static int Run(string[] args) => 0;
    }
}
