// Stand-in for DOTween (DG.Tweening), which can't be had here: DOMove and DOJump move a transform
// frame by frame in game time and call OnComplete at the end; a tween whose object is destroyed
// stops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        private static readonly List<Tween> running = new List<Tween>();

        private readonly Transform target;
        private readonly Vector3 start;
        private readonly Vector3 end;
        private readonly float jumpPower;
        private readonly int numJumps;
        private readonly float duration;
        private float elapsed;
        private TweenCallback onComplete = delegate { };

        internal Tween(Transform target, Vector3 end, float jumpPower, int numJumps, float duration)
        {
            this.target = target;
            this.start = target.position;
            this.end = end;
            this.jumpPower = jumpPower;
            this.numJumps = numJumps;
            this.duration = duration;
            running.Add(this);
        }

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        internal static void UpdateAll(float deltaTime)
        {
            foreach (Tween tween in running.ToList())
            {
                if (tween.target == null)
                {
                    running.Remove(tween);
                    continue;
                }
                tween.elapsed += deltaTime;
                float t = tween.duration > 0 ? Mathf.Clamp01(tween.elapsed / tween.duration) : 1f;
                float arc = tween.jumpPower * (float)Math.Abs(Math.Sin(Math.PI * tween.numJumps * t));
                tween.target.position = tween.start + (tween.end - tween.start) * t + Vector3.up * arc;
                if (t >= 1f)
                {
                    running.Remove(tween);
                    tween.onComplete();
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tween(target, endValue, 0f, 0, duration);
        }

        public static Tween DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            return new Tween(target, endValue, jumpPower, numJumps, duration);
        }
    }
}
