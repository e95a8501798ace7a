// Stand-ins for the sound and weapon asset classes (Game.Managers.SoundManager,
// Game.Weapons.TraceSFX), which can't be had here.
using UnityEngine;

namespace Game.Managers
{
    public class SoundManager : MonoBehaviour
    {
        public enum SoundType
        {
            Sound,
        }

        /// <summary>
        /// No audio device here: nothing is played.
        /// </summary>
        public static void PlaySoundAtPosition(AudioClip clip, Vector3 position, SoundType soundType)
        {
        }
    }
}

namespace Game.Weapons
{
    /// <summary>
    /// The trace of a shot: placed at the muzzle, turned along the shot, its particles played.
    /// </summary>
    public class TraceSFX : MonoBehaviour
    {
        public void Emit(Vector3 position, Vector3 direction)
        {
            transform.position = position;
            transform.LookAt(position + direction);
            GetComponentInChildren<ParticleSystem>().Play();
        }
    }
}
