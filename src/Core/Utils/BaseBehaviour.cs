using System.Collections;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Base of the game's behaviours: the Unity messages as protected virtuals, so subclasses
    /// override them and call base, and an Invoke that takes a method instead of its name.
    /// </summary>
    public class BaseBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Calls the action after the delay (in seconds), like Unity's Invoke by name.
        /// </summary>
        protected void Invoke(System.Action action, float delay)
        {
            StartCoroutine(InvokeAfter(action, delay));
        }

        private IEnumerator InvokeAfter(System.Action action, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (action != null)
            {
                action();
            }
        }
    }
}
