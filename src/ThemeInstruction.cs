/*
 * One serialized theme step: a property type, a target value for that type and the material
 * properties it drives. Init stores each target's current value as its start, and Apply blends
 * from those starts toward the target by t.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ThemeInstruction
{
    public ThemeProperty.Type type = ThemeProperty.Type.COLOR;
    public Color color;
    public Vector4 vector = default(Vector4);
    public float floatValue = 0;
    public Texture texture;

    public List<ThemeProperty> targets = new List<ThemeProperty>();

    public void Init()
    {
        for (int i = 0; i < targets.Count; i++)
            targets[i].Init(type);
    }

    public void Apply(float t)
    {
        for (int i = 0; i < targets.Count; i++)
        {
            // Init must run first, since it alone sets the start values read here; a float going
            // from 0 to 4 at t 0.5 becomes 2.
            if (type == ThemeProperty.Type.COLOR)
                targets[i].SetColour(Color.Lerp(targets[i].startColour, color, t));

            if (type == ThemeProperty.Type.FLOAT)
                targets[i].SetFloat(Mathf.Lerp(targets[i].startFloat, floatValue, t));

            // Textures are not blended and are set outright at every t.
            if (type == ThemeProperty.Type.TEXTURE)
                targets[i].SetTexture(texture);

            if (type == ThemeProperty.Type.VECTOR)
                targets[i].SetVector(Vector4.Lerp(targets[i].startVector, vector, t));
        }
    }
}
