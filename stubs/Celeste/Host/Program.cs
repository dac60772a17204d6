// Stand-in for the game's executable: loads the mod and runs a map (see HostRunner).
namespace Celeste.Mod.Host
{
    public static class Program
    {
        public static int Main(string[] args) => HostRunner.Run(args);
    }
}
