/*
 * Plays the optional attackEffect particles after every base attack.
 */
using UnityEngine;

namespace AutoChess
{
    public class UnitMelee : UnitBase
    {
        [SerializeField]
        private ParticleSystem attackEffect;

        protected override void Attack()
        {
            base.Attack();
            if(attackEffect != null)
            {
                attackEffect.Play();
            }
        }
    }
}
