using System;

public static class InputEvents
{
    public enum PressType
    {
        DOWN,
        UP
    }

    /// <summary>
    /// A press or release on the touch area.
    /// </summary>
    public static event Action<PressType> Input;
    public static void SendInputEvent(PressType pressType)
    {
        if (Input != null)
            Input(pressType);
    }
}
