/*
 * Shows the current XP value and the next level's XP total in two separate text fields.
 */
using Core.Utils;
using Core.XP;

public class PlankXpBar : XPBar 
{
    protected override void SetText(float textValue) 
    {
        int xpTotal = MonoSingleton<XPManager>.Instance.GetNextLevelXPForLevel();
        m_XPText.text = "" + (int)textValue;
        m_xpBarText.text = "" + xpTotal;
    }
}
