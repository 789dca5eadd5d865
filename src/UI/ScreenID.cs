/*
 * The two screens PlankScreenManager pushes by id.
 */
namespace UI
{
    public enum ScreenID
    {
        START_SCREEN,
        GAMEPLAY_SCREEN
    }
}
