/*
 * On each attack, spawns a new HeavyProjectile at firePoint and gives it the target's position at
 * the moment of firing.
 */
using AutoChess;
using UnityEngine;
using Game.Weapons;

namespace AutoChess
{
    public class UnitRangedHeavy : UnitRanged
    {
        [SerializeField]
        private HeavyProjectile projectile;

        protected override void Attack()
        {
            base.Attack();

            HeavyProjectile proj = Instantiate(projectile);
            proj.transform.position = firePoint.position;
            proj.Init(target.transform.position);
        }
    }
}
