/*
 * When struck, sends the projectile on the same object toward a point 20 units past the strike
 * point, along the strike direction.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Projectile
{
    public class PlayerProjectileDeflect : HorseBehaviour
    {
        [CompRef]
        private PointArcProjectile projectile;

        public void Strike(StrikeInfo strike)
        {
            projectile.Deflect(strike.Point + strike.Direction * 20);
        }
    }
}
