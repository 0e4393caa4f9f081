/*
 * Grows its object uniformly: it starts 2 above its x scale and adds 1 per second, so from 1 it
 * reaches 6 after 3 s.
 */
using UnityEngine;
using R2API.Networking;

namespace Bomber
{
    internal class ProgressiveScale : MonoBehaviour
    {
        internal float baseScale;
        private void OnEnable()
        {
            baseScale = transform.localScale.x + 2;
        }

        private void FixedUpdate()
        {
            baseScale += Time.fixedDeltaTime;
            transform.localScale = new Vector3(baseScale, baseScale, baseScale);
        }
    }
}
