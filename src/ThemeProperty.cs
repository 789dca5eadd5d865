/*
 * Names one shader property on one material and reads or writes it by that name. It also keeps the
 * value Init captures as the start point that ThemeInstruction blends from.
 */
using System;
using UnityEngine;

[Serializable]
public class ThemeProperty
{
    public enum Type
    {
        COLOR,
        FLOAT,
        TEXTURE,
        VECTOR,
    }

    public string name = "_Color";
    public Material material;
    public int shaderIndex;
    public Type type = Type.COLOR;

    public Color startColour;
    public Vector4 startVector = default(Vector4);
    public Texture startTexture;
    public float startFloat = 0;

    public void SetColour(Color color)
    {
        material.SetColor(name, color);
    }

    public void SetFloat(float value)
    {
        material.SetFloat(name, value);
    }

    public void SetTexture(Texture texture)
    {
        material.SetTexture(name, texture);
    }

    public void SetVector(Vector4 vector4)
    {
        material.SetVector(name, vector4);
    }

    /// <summary>
    /// Called through ThemeInstruction.Init before each blend; the type passed in overwrites the
    /// serialized type, and only the start field for that type is refreshed, so the other start
    /// fields keep earlier values.
    /// </summary>
    public void Init(Type t)
    {
        type = t;

        if (type == Type.COLOR)
            startColour = GetColour();

        if (type == Type.FLOAT)
            startFloat = GetFloat();

        if (type == Type.TEXTURE)
            startTexture = GetTexture();

        if (type == Type.VECTOR)
            startVector = GetVector();
    }

    /// <summary>
    /// Each getter and setter uses the material directly, so it needs one assigned.
    /// </summary>
    public Color GetColour()
    {
        return material.GetColor(name);
    }

    public float GetFloat()
    {
        return material.GetFloat(name);
    }

    public Texture GetTexture()
    {
        return material.GetTexture(name);
    }

    public Vector4 GetVector()
    {
        return material.GetVector(name);
    }
}
