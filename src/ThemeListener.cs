/*
 * Each frame, also in edit mode, reads one property's current value from its material and forwards
 * it to the UnityEvent matching the configured type, so other components can follow theme changes.
 * The event fires every frame whether or not the value changed.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
public class ThemeListener : MonoBehaviour
{
    [Serializable]
    public class ThemeFloatChangeEvent : UnityEvent<float> { }

    [Serializable]
    public class ThemeColorChangeEvent : UnityEvent<Color> { }

    [Serializable]
    public class ThemeTextureChangeEvent : UnityEvent<Texture> { }

    [SerializeField] private ThemeProperty.Type m_type;
    [SerializeField] private ThemeProperty m_property = null;
    [SerializeField] private ThemeFloatChangeEvent m_onPropertyFloatChange;
    [SerializeField] private ThemeColorChangeEvent m_onPropertyColorChange;
    [SerializeField] private ThemeTextureChangeEvent m_onPropertyTextureChange;

    private void Update()
    {
        // Without both a property and its material the listener does nothing this frame.
        if (m_property == null || m_property.material == null)
            return;

        // VECTOR matches no branch, so a vector listener never fires.
        if (m_type == ThemeProperty.Type.FLOAT)
            m_onPropertyFloatChange.Invoke(m_property.GetFloat());
        else if (m_type == ThemeProperty.Type.COLOR)
            m_onPropertyColorChange.Invoke(m_property.GetColour());
        else if (m_type == ThemeProperty.Type.TEXTURE)
            m_onPropertyTextureChange.Invoke(m_property.GetTexture());
    }   
}
