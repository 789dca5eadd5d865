/*
 * A ScriptableObject asset that blends its list of instructions onto materials, either over a span
 * of time, by a 0-1 value the caller supplies, or at once. Each blend makes this theme the
 * ThemeManager's current theme, has InitAll capture every target's starting value, then passes a
 * progress value to all instructions each frame. A running blend stops as soon as another theme
 * becomes current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu]
public class Theme : ScriptableObject
{
    [SerializeField] private List<ThemeInstruction> m_instructions = new List<ThemeInstruction>();

    public List<ThemeInstruction> instructions
    {
        get { return m_instructions; }
    }

    public IEnumerator Apply(float time = 0)
    {
        float timer = 0;

        MonoSingleton<ThemeManager>.Instance.current = this;

        InitAll();

        while (timer <= time)
        {
            if (MonoSingleton<ThemeManager>.Instance.current != this)
                break;

            timer += Time.deltaTime;

            // With time 2 and frames of 0.5 s, t runs 0.25, 0.5 and so on; with the default time
            // 0, t is +Infinity (or NaN if deltaTime is 0), which the check below turns into an
            // instant final state.
            float t = timer / time;

            if (t < 0 || t > 1 || float.IsNaN(t))
            {
                // An overshoot, such as timer 1.2 against time 1, still ends exactly on the target
                // values.
                ApplyAll(1);
                break;
            }

            ApplyAll(t);

            yield return null;
        }
    }

    public IEnumerator ApplyConditional(Func<float> condition) //callback expecting return value from 0-1
    {       
        float value = 0;

        MonoSingleton<ThemeManager>.Instance.current = this;

        InitAll();

        while (value < 1)
        {
            if (MonoSingleton<ThemeManager>.Instance.current != this)
                break;

            value = condition();

            // Out-of-range or NaN values snap to the final state and end the blend; exactly 1 is
            // applied and then ends the loop at the next check.
            if (value < 0 || value > 1 || float.IsNaN(value))
            {
                ApplyAll(1);
                break;
            }

            ApplyAll(value);

            yield return null;
        }
    }

    private void InitAll()
    {
        for (int i = 0; i < instructions.Count; i++)
            instructions[i].Init();
    }

    public void ApplyAll(float t)
    {
        for (int i = 0; i < instructions.Count; i++)
            instructions[i].Apply(t);
    }

    public void ApplyInstant()
    {
        ApplyAll(1);
    }

    private void OnValidate()
    {
        ThemeManager manager = FindObjectOfType<ThemeManager>();

        if (manager == null)
            return;

        // Editing the asset while it is the active theme hands it back to the manager's GoToTheme
        // with a time of 0.
        if (manager.current == this)
            manager.StartCoroutine(manager.GoToTheme(this, 0));
    }
}
