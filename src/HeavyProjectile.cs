/*
 * Moves a projectile in a straight line toward a fixed world point passed to Init, facing it each
 * frame. It stays still until Init is called. Within 0.1 units of the point it spawns an explosion
 * effect, removed after one second, and destroys itself.
 */
using UnityEngine;

namespace AutoChess
{
    public class HeavyProjectile : MonoBehaviour
    {
        [SerializeField]
        private GameObject explosionPrefab;

        private bool isInited;
        private Vector3 target;

        [SerializeField]
        private float speed = 10;

        public void Init(Vector3 target)
        {
            isInited = true;
            this.target = target;
        }

        private void Update()
        {
            if (!isInited)
            {
                return;
            }

            float dist = Vector3.Distance(target, transform.position);
            if (dist < 0.1f)
            {
                Explode();
                Destroy(gameObject);
                return;
            }

            // MoveTowards never overshoots the target, so the 0.1 distance check is eventually
            // met.
            transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
            transform.LookAt(target);
        }

        private void Explode()
        {
            GameObject explosionGO = Instantiate(explosionPrefab);
            explosionGO.transform.position = transform.position;
            Destroy(explosionGO, 1f);
        }
    }
}
