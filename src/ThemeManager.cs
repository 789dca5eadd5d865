using System.Collections;
using Core.Utils;

/// <summary>
/// Keeps the theme being applied; Theme.Apply stops when another theme becomes current.
/// </summary>
public class ThemeManager : MonoSingleton<ThemeManager>
{
    public Theme current;

    public IEnumerator GoToTheme(Theme theme, float time)
    {
        yield return theme.Apply(time);
    }
}
