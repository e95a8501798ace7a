/*
 * A unit that fires from firePoint rather than closing in. It picks a random target, starts
 * attacking from where it stands, and draws a trace towards the target on each attack.
 */
using UnityEngine;
using Game.Weapons;
using System;
using System.Collections.Generic;

namespace AutoChess
{
    public class UnitRanged : UnitBase
    {
        [SerializeField]
        private TraceSFX trace;
        [SerializeField]
        protected Transform firePoint;

        protected override void Attack()
        {
            base.Attack();
            Vector3 fireDirection;
            Vector3 aimPoint = this.target.transform.position;
            aimPoint.y = this.firePoint.position.y;
            // The aim point is raised to firePoint's height, so the trace direction is horizontal.
            fireDirection = aimPoint - this.firePoint.position;
            if(this.trace != null)
            {
                this.trace.Emit(this.firePoint.position, fireDirection);
            }
        }


        public override void SelectTarget(List<UnitBase> targets)
        {
            if (target != null && !target.IsDead()) return;

            if(targets.Count == 0)
            {
                this.currentState = State.Idle;
                return;
            }

            // There is no random jitter here, so the first shot comes after exactly the clamped
            // cooldown, for example 0.2 seconds for a 0.1 cooldown.
            attackTime = Mathf.Max(def.attackCooldown, minAttackCooldown);
            this.target = targets[UnityEngine.Random.Range(0, targets.Count)];
            this.currentState = State.Attack;
        }
    }
}
