using System.Collections;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;
using MonoMod.Utils;


namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Extra player placed from map data; invertedHoriz mirrors its horizontal input and its dash
    /// aim.
    /// </summary>
    [CustomEntity("BelveRel/AdditionalPlayer")]
    internal class AdditionalPlayer : Player
    {
        public static bool isDashCoroutineLoaded;
        bool is_inverted;

        public AdditionalPlayer(EntityData data, Vector2 offset) : base(data.Position + offset, data.Bool("badelineSprite", false) ? PlayerSpriteMode.Badeline : PlayerSpriteMode.Madeline)
        {
            this.is_inverted = data.Bool("invertedHoriz", false);
        }


        public override void Update()
        {
            // MoveX is shared input, so it is negated only around base.Update and restored after;
            // the two flips must stay paired.
            if(is_inverted)
                Input.MoveX.Value *= -1;

            base.Update();

            if (is_inverted)
                Input.MoveX.Value *= -1;
        }


        public override void Added(Scene scene)
        {
            base.Added(scene);

            // The hook is static and shared by all instances; the flag keeps it from being added
            // twice. Removing the last instance in the scene unhooks it.
            if (!isDashCoroutineLoaded) //Можно было и в конструктор засунуть, конечно
            {
                On.Celeste.Player.DashCoroutine += onDashCoroutine;
                isDashCoroutineLoaded = true;
            }
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);

            if (isDashCoroutineLoaded && scene.Entities.FindFirst<AdditionalPlayer>() == null)
            {
                On.Celeste.Player.DashCoroutine -= onDashCoroutine;
                isDashCoroutineLoaded = false;
            }
        }


        private static IEnumerator onDashCoroutine(On.Celeste.Player.orig_DashCoroutine orig, Player self)
        {
            IEnumerator vanillaCoroutine = orig(self);
            //Здесь обрабатываем, только если self имеет тип AdditionalPlayer, иначе просто вернём корутину без изменений
            if (!(self is AdditionalPlayer))
            {
                // Other players get the vanilla coroutine back as a nested enumerator.
                yield return vanillaCoroutine;
                yield break;
            }
            // Runs the vanilla dash up to its first yield, after which lastAim is read here and
            // mirrored before the rest of the dash continues.
            if (vanillaCoroutine.MoveNext())    //Запуск корутины и проверка на отработку до первого yield.
                yield return vanillaCoroutine.Current;
            if (!self.OverrideDashDirection.HasValue)
            {
                AdditionalPlayer p = self as AdditionalPlayer;
                //vanilla lastAim - приватное поле Player, код ниже читает его и при инверсии умножает X на -1.
                DynData<Player> playerData = new DynData<Player>(self);
                Vector2 vec = playerData.Get<Vector2>("lastAim");
                if (p.is_inverted)
                    vec.X *= -1;
                playerData.Set("lastAim", vec);
            }
            while (vanillaCoroutine.MoveNext()) //Нормальная отработка корутины
                yield return vanillaCoroutine.Current;
            yield break;
        }
    }
}
