// Stand-in for the game's own entity loading: the map names of the vanilla entities a test map places.
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Host
{
    public static class VanillaEntities
    {
        /// <summary>Adds a loader for each vanilla map name to EntityLoaders.Loaders.</summary>
        public static void Register()
        {
            var l = EntityLoaders.Loaders;
            l["strawberry"] = l["goldenBerry"] = (level, ld, offset, data) => new Strawberry(data, offset, new EntityID(ld.Name, data.ID));
            l["key"] = (level, ld, offset, data) => new Key(data, offset, new EntityID(ld.Name, data.ID));
            l["refill"] = (level, ld, offset, data) => new Refill(data, offset);
            l["spikesUp"] = (level, ld, offset, data) => new Spikes(data, offset, Spikes.Directions.Up);
            l["spikesDown"] = (level, ld, offset, data) => new Spikes(data, offset, Spikes.Directions.Down);
            l["spikesLeft"] = (level, ld, offset, data) => new Spikes(data, offset, Spikes.Directions.Left);
            l["spikesRight"] = (level, ld, offset, data) => new Spikes(data, offset, Spikes.Directions.Right);
            l["jumpThru"] = (level, ld, offset, data) => new JumpthruPlatform(data, offset);
            l["lightning"] = (level, ld, offset, data) => new Lightning(data, offset);
            l["lightningBlock"] = (level, ld, offset, data) => new LightningBreakerBox(data, offset);
            l["touchSwitch"] = (level, ld, offset, data) => new TouchSwitch(data, offset);
            l["puffer"] = (level, ld, offset, data) => new Puffer(data, offset);
            l["seeker"] = (level, ld, offset, data) => new Seeker(data, offset);
            l["dashBlock"] = (level, ld, offset, data) => new DashBlock(data, offset, new EntityID(ld.Name, data.ID));
            l["templeCrackedBlock"] = (level, ld, offset, data) => new TempleCrackedBlock(new EntityID(ld.Name, data.ID), data, offset);
            l["dreamBlock"] = (level, ld, offset, data) => new DreamBlock(data, offset);
            l["spring"] = (level, ld, offset, data) => new Spring(data, offset, Spring.Orientations.Floor);
            l["wallSpringLeft"] = (level, ld, offset, data) => new Spring(data, offset, Spring.Orientations.WallLeft);
            l["wallSpringRight"] = (level, ld, offset, data) => new Spring(data, offset, Spring.Orientations.WallRight);
            // The game also picks dust spinners by chapter and gives crystal spinners a colour;
            // here only the entity's dust attribute decides between the two kinds.
            l["spinner"] = (level, ld, offset, data) => data.Bool("dust") ? new DustStaticSpinner(data, offset) : new CrystalStaticSpinner(data, offset);
            l["bumper"] = (level, ld, offset, data) => new Bumper(data, offset);
            l["booster"] = (level, ld, offset, data) => new Booster(data, offset);
            l["theoCrystal"] = (level, ld, offset, data) => new TheoCrystal(data, offset);
            l["bird"] = (level, ld, offset, data) => new BirdNPC(data, offset);
            l["changeRespawnTrigger"] = (level, ld, offset, data) => new ChangeRespawnTrigger(data, offset);
            l["cameraOffsetTrigger"] = (level, ld, offset, data) => new CameraOffsetTrigger(data, offset);
            l["windTrigger"] = (level, ld, offset, data) => new WindTrigger(data, offset);
        }
    }
}
