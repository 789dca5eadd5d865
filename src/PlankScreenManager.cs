using Core.Utils;
using UI;

/// <summary>
/// Pushes the game's screens by id. Each id has a screen prefab under ScreenManager.SCREEN_PATH.
/// </summary>
public static class PlankScreenManager
{
    public const string START_SCREEN_NAME = "StartScreen";
    public const string GAMEPLAY_SCREEN_NAME = "GameplayScreen";

    public static void PushScreen(ScreenID screenID, bool popCurrent)
    {
        string screenName = screenID == ScreenID.START_SCREEN ? START_SCREEN_NAME : GAMEPLAY_SCREEN_NAME;
        MonoSingleton<ScreenManager>.Instance.PushScreen(screenName, popCurrent);
    }
}
