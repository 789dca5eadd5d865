/*
 * Shows a rescue message and plays the rescue animation; when it ends, Die invokes the callback
 * passed to Configure and destroys the widget. The callback must not be null, because Die calls it
 * directly.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UI;

public class RescueAnimalWidget : MonoBehaviour
{
    private const string ANIM_RESCUESEQUENCE = "RescueSequence";

    [SerializeField]
    private Text m_text;
    [SerializeField]
    private UIAnimator m_anim;

    private Action m_callback;

    public void Configure(string text, Action callback)
    {
        m_text.text = text;
        m_callback = callback;
        m_anim.PlayAnimation(ANIM_RESCUESEQUENCE, Die);
    }

    private void Die()
    {
        m_callback();
        Destroy(gameObject);
    }
}
