// Stand-in for the DOTween plug-in (DG.Tweening): the two shortcut tweens the viewer calls,
// DOMoveX on a Transform and DOColor on a UI Graphic. A runner object on the frame loop moves each
// tween linearly from the value at its start to the end value over its duration.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// A running tween. The callers ignore it.
    /// </summary>
    public class Tweener
    {
        internal UnityEngine.Object target;
        internal string property;
        internal float duration;
        internal float elapsed;
        internal Action<float> apply;
    }

    public static class DOTweenExtensions
    {
        /// <summary>
        /// Moves the transform's world x to endValue over duration seconds.
        /// </summary>
        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            float startValue = target.position.x;
            return DOTweenRunner.Add(target, "position.x", duration, t =>
            {
                Vector3 position = target.position;
                position.x = Mathf.Lerp(startValue, endValue, t);
                target.position = position;
            });
        }

        /// <summary>
        /// Fades the graphic's color to endValue over duration seconds.
        /// </summary>
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            Color startValue = target.color;
            return DOTweenRunner.Add(target, "color", duration, t =>
            {
                target.color = Color.Lerp(startValue, endValue, t);
            });
        }
    }

    /// <summary>
    /// Advances the tweens every frame, on an object kept across scene loads.
    /// </summary>
    internal class DOTweenRunner : MonoBehaviour
    {
        private static DOTweenRunner s_Runner;
        private static readonly List<Tweener> s_Tweens = new List<Tweener>();

        internal static Tweener Add(UnityEngine.Object target, string property, float duration, Action<float> apply)
        {
            if (s_Runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Runner = go.AddComponent<DOTweenRunner>();
            }
            // A new tween of the same property of the same target replaces the running one.
            s_Tweens.RemoveAll(tween => object.ReferenceEquals(tween.target, target) && tween.property == property);
            Tweener tweener = new Tweener
            {
                target = target,
                property = property,
                duration = duration,
                apply = apply
            };
            s_Tweens.Add(tweener);
            return tweener;
        }

        void Update()
        {
            foreach (Tweener tween in s_Tweens.ToArray())
            {
                if (tween.target == null)
                {
                    s_Tweens.Remove(tween);
                    continue;
                }
                tween.elapsed += Time.deltaTime;
                float t = tween.duration > 0f ? Mathf.Clamp01(tween.elapsed / tween.duration) : 1f;
                tween.apply(t);
                if (t >= 1f)
                {
                    s_Tweens.Remove(tween);
                }
            }
        }
    }
}
