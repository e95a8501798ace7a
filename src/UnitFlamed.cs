/*
 * Adds a flame particle burst to each attack. The system is stopped on Start and whenever the unit
 * is enabled, played after the base attack, and stopped again playTime seconds later through a
 * name-based Invoke.
 */
using UnityEngine;

namespace AutoChess
{
    public class UnitFlamed : UnitBase
    {
        [SerializeField]
        private ParticleSystem particleSystem;
        [SerializeField]
        private float playTime = 0.5f;

        private void Start()
        {
            if (particleSystem == null) return;
            particleSystem.Stop();
        }

        protected override void Attack()
        {
            base.Attack();
            if (particleSystem == null) return;

            particleSystem.Play();
            this.Invoke("StopPlay", playTime);
        }

        private void StopPlay()
        {
            particleSystem.Stop();
        }

        private void OnEnable()
        {
            if (this.particleSystem != null)
            {
                this.particleSystem.Stop();
            }
        }
    }
}
