// Stand-in for the game's Session: the current room, respawn point, flags, counters and totals of one play.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Celeste.Mod.Host;

namespace Celeste
{
    public partial class Session
    {
        public AreaKey Area;
        public string Level;
        public Vector2? RespawnPoint;
        public HashSet<string> Flags = new HashSet<string>();
        public List<Counter> Counters = new List<Counter>();
        public int Deaths;
        public long Time;
        public int Dashes;
        public bool Dreaming;
        public bool FirstLevel = true;
        public HashSet<EntityID> DoNotLoad = new HashSet<EntityID>();
        public HashSet<EntityID> Keys = new HashSet<EntityID>();
        public HashSet<EntityID> Strawberries = new HashSet<EntityID>();
        public MapData MapData;

        public Session(MapData map)
        {
            MapData = map;
            Area = map.Area;
            Level = map.Levels.Count > 0 ? map.Levels[0].Name : "";
        }

        public LevelData LevelData => MapData.Get(Level);

        public bool GetFlag(string flag) => Flags.Contains(flag);

        public void SetFlag(string flag, bool setTo = true)
        {
            // Each real change of a flag is printed to the host log, which the game's SetFlag does
            // not do; setting a flag already set or clearing one already clear prints nothing.
            if (setTo ? Flags.Add(flag) : Flags.Remove(flag)) HostLog.Print("flag", (setTo ? "set " : "cleared ") + flag);
        }

        public int GetCounter(string counter) => Counters.FirstOrDefault(c => c.Key == counter)?.Value ?? 0;

        public void SetCounter(string counter, int value)
        {
            Counter c = Counters.FirstOrDefault(x => x.Key == counter);
            if (c == null) Counters.Add(c = new Counter { Key = counter });
            c.Value = value;
        }

        public void IncrementCounter(string counter) => SetCounter(counter, GetCounter(counter) + 1);

        public class Counter
        {
            public string Key;
            public int Value;
        }
    }
}
