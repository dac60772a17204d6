/*
 * Wraps one door marker. It is added to the door as a component at its start position, plays its
 * open or closed animation on request, and is pushed along a fixed direction vector by a distance
 * (accet). Render skips it once that distance reaches accet_max.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

class CustomHeartDoorSprite
{
    Sprite sprite;

    Vector2 start;
    Vector2 dir;
    float accet;
    float accet_max;

    int row;
    int column;

    public CustomHeartDoorSprite(CustomHeartDoor parent, Sprite sprite, Vector2 pos, DirectionEnum dir, int row, int column, float accet_max)
    {
        this.sprite = sprite;
        sprite.Position = pos;
        parent.Add(sprite);

        this.start = pos;
        this.dir = PortalController.GetVectorFromDirection(dir);
        accet = 0;

        this.row = row;
        this.column = column;
        this.accet_max = accet_max;
    }

    public void Open() {                            sprite.Play("open");    }
    public void Close() {                           sprite.Play("closed");  }


    /// <summary>
    /// The position is always rebuilt from start, so repeated AddAccet calls add up the distance
    /// without drift.
    /// </summary>
    public void SetAccet(float accet) {         this.accet = accet; sprite.Position = start + dir * accet;  }
    public void AddAccet(float add) {           SetAccet(accet + add);                                      }

    public void Render()
    {
        if (accet < accet_max)
            sprite.Render();
    }

    public Sprite     GetSprite =>  sprite;
    public Vector2    GetDirection =>  dir;
}
