/*
 * Runs an XP bar screen that animates from the value it shows toward the latest XP total reported
 * by events. It pauses for a level-up reward screen and then carries leftover XP over. The bar is
 * an Animator frozen at speed zero and placed by normalised time, with a label showing current
 * over required XP. XPUpdated sets the target, Update adds a step each frame and asks XPManager to
 * check for a level-up, LevelUp pushes the reward screen, and ReturnToScreen resumes the fill.
 * InterruptBar lets callers skip the fill, running their callback at once or after the reward
 * screen closes.
 */
using Core.Audio;
using Core.Events;
using Core.Localisation;
using Core.Utils;
using Core.XP;
using Evrario;
using EvrarioObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class XPBar : UI.Screen
{
    private const float REWARD_SCREEN_DELAY = 0.5f;

    private const string ANIM_XPBAR0TO100PERCENT = "XPBar0to100Percent";
    private const string ANIM_DEFAULTSTATE = "DefaultState";
    private const string ANIM_XPBARNOTGLOW = "XPBarNotGlow";
    private const string ANIM_XPBARGLOW = "XPBarGlow";
    private const string ANIM_DEFAULT = "Default";

    private const string ANIM_XPTOOLTIPHIDE = "XPToolTipHide";
    private const string ANIM_XPTOOLTIPREVEAL = "XPToolTipReveal";

    [SerializeField]
    protected UIAnimator m_toolTipAnim;

    [SerializeField]
    protected Text m_XPText;

    [SerializeField]
    protected Text m_xpBarText;

    [SerializeField]
    private Text m_levelText;

    [SerializeField]
    protected Animator m_barAnim;

    [SerializeField]
    protected Animator m_flashingBarAnim;

    [SerializeField]
    private UI.Screen m_rewardScreen;

    [SerializeField]
    private ParticleSystem m_rewardBalls;

    [SerializeField]
    private AudioSource m_audioSource;

    /// <summary>
    /// Required XP for the current level: the bar's 100 percent point and the clamp limit for
    /// m_barValue.
    /// </summary>
    private int m_barMax;

    private float m_barValue;
    /// <summary>
    /// Unclamped accumulator that Update advances by m_numPerFrame and copies into m_barValue, so
    /// resetting it restarts the fill.
    /// </summary>
    private float m_floatTempBarValue;
    private bool m_isAllowedToLerp = true;
    /// <summary>
    /// XP added per frame, raised in HandleXPUpdated when the fill would take longer than
    /// m_maxTime.
    /// </summary>
    private float m_numPerFrame;
    /// <summary>
    /// XP total the bar fills toward; after a level-up it holds only the carried-over amount.
    /// </summary>
    private float m_target;
    private float m_maxTime = 3.0f;

    private bool m_popBackAfterDismiss;
    private bool m_hasLeveledUp;
    /// <summary>
    /// Callback from InterruptBar, kept until ReturnToScreen when a level-up is pending; while set,
    /// it also blocks further interrupts.
    /// </summary>
    private System.Action m_barInterruptCallback;

    private float m_xpBarSFXVolume = 1.0f;

    protected override void Awake()
    {
        base.Awake();

        SetValues();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    public void SetValues()
    {
        // Speed zero freezes the animator, so Play with a normalised time sets a fixed fill
        // position instead of running the clip.
        m_barAnim.speed = 0f;
        int xp = MonoSingleton<XPManager>.Instance.GetXP();
        m_barAnim.gameObject.SetActive(xp != 0);
        SetText(xp);

        SetInitBar();

        m_barMax = MonoSingleton<XPManager>.Instance.GetNextLevelXPForLevel();

        // XP at or past the requirement starts the drawn value at zero, not beyond the end of the
        // bar.
        if(xp >= m_barMax)
        {
            m_barValue = 0;
        }
        else
        {
            m_barValue = MonoSingleton<XPManager>.Instance.GetXP();
        }
        
        m_floatTempBarValue = m_barValue;

        if (m_audioSource != null)
        {
            // Keeps the inspector volume as the full level that UpdateLoopingSFXVolume restores
            // after muting.
            m_xpBarSFXVolume = m_audioSource.volume;
        }

        if (m_rewardBalls != null)
        {
            m_rewardBalls.Stop();
        }

    }

    protected override void Start()
    {
        base.Start();

        XPSystemEvents.XPUpdated += HandleXPUpdated;
        XPSystemEvents.LevelUp += LevelUpEvent;
        XPSystemEvents.DoubleXPLevelUp += SetBarFlash;
        UIEvents.XPRewardClosed += XPRewardScreenClosed;

        // Called after the subscriptions above, so any event it raises synchronously reaches this
        // bar.
        MonoSingleton<XPManager>.Instance.CheckLevelUpSinceReturning();
    }

    void XPRewardScreenClosed()
    {
        SetBarFlash(false);

        // Draws zero, then redraws the bar from XPManager's stored XP; the fill resumes toward
        // whatever m_target still holds.
        m_barValue = 0;
        SetText(m_barValue);
        m_isAllowedToLerp = true;

        SetInitBar();

    }

    protected virtual void SetText(float textValue)
    {
        int reqXp = MonoSingleton<XPManager>.Instance.GetNextLevelXPForLevel();
        // The cast truncates, so 45.7 with 200 required shows 45/200.
        m_XPText.text = (int)textValue + "/" + reqXp;
    }

    public void SetInitBar()
    {
        if (m_levelText != null)
        {
            int level = MonoSingleton<XPManager>.Instance.GetLevel();
            m_levelText.text = level.ToString();
        }

        int requiredXPTarget = MonoSingleton<XPManager>.Instance.GetNextLevelXPForLevel();
        // Example: 50 XP of 200 required gives 0.25, which puts the frozen bar a quarter of the
        // way along the clip.
        float normalisedXP = MonoSingleton<XPManager>.Instance.GetXP() / (float)requiredXPTarget;

        m_barAnim.Play(ANIM_XPBAR0TO100PERCENT, 0, normalisedXP);
    }

    public void SetBarFlash(bool flash)
    {
        if (m_flashingBarAnim != null)
        {
            if (!flash)
            {
                m_flashingBarAnim.Play(ANIM_XPBARNOTGLOW);
            }
            else
            {
                m_flashingBarAnim.Play(ANIM_XPBARGLOW);
            }
        }
        
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removes each handler added in Start, so the events no longer reference this destroyed
        // bar.
        XPSystemEvents.XPUpdated -= HandleXPUpdated;
        XPSystemEvents.LevelUp -= LevelUpEvent;
        XPSystemEvents.DoubleXPLevelUp -= SetBarFlash;
        UIEvents.XPRewardClosed -= XPRewardScreenClosed;
    }

    protected virtual void HandleXPUpdated(int xp)
    {
        GameSettings gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
        GameSettings.XPSystemSettings tempXPSettings = gameSettings.xpSystemSettings;

        m_barAnim.gameObject.SetActive(true);

        m_target = xp;

        float tempDifference = m_target - m_barValue;

        m_numPerFrame = tempXPSettings.xpBarValueToGivePerFrame;

        // Estimated seconds at one step per fixed tick: a gap of 300, a step of 2 and a tick of
        // 0.02 give 3 seconds.
        float fillTime = tempDifference / m_numPerFrame * Time.fixedDeltaTime;

        m_maxTime = tempXPSettings.xpBarMaxWaitTime;

        // A slow fill is sped up to take m_maxTime: 3 seconds against a 1.5 second cap turns a
        // step of 2 into 2*3/1.5 = 4.
        if (fillTime > m_maxTime)
        {
            m_numPerFrame = (m_numPerFrame * fillTime / m_maxTime);
        }

        m_floatTempBarValue = m_barValue;

        if (m_rewardBalls != null)
        {
            // Particles and the looping sound start only when they are not already playing, so
            // repeated updates during a fill don't restart them.
            if (!m_rewardBalls.isPlaying)
            {
                ParticleSystem.MainModule rewardBallParticlesMain = m_rewardBalls.main;
                rewardBallParticlesMain.duration = fillTime;

                m_rewardBalls.Play();

                m_rewardBalls.gameObject.SetActive(true);

                PlayLoopingXPSound();
            }
            
        }
    }

    private void PlayLoopingXPSound()
    {
        if (m_audioSource != null)
        {
            m_audioSource.Play();
        }
    }

    private void StopLoopingXPSound()
    {
        if (m_audioSource != null)
        {
             m_audioSource.Stop();
        }
    }

    private IEnumerator ShowRewardScreenAfterDelay(float delay)
    {
        // After the delay the reward screen is pushed; closing it calls ReturnToScreen.
        yield return new WaitForSeconds(delay);

        UI.Screen rewardScreenUI = MonoSingleton<ScreenManager>.Instance.PushScreen(m_rewardScreen, false);

        XPRewardScreen rewardScreen = rewardScreenUI.gameObject.GetComponent<XPRewardScreen>();
        rewardScreen.SetBoxColour(XPRewardScreen.BoxColours.YELLOW);
        rewardScreen.Config(ReturnToScreen);

        // The fill stops while the reward screen is up, and the accumulator restarts at zero for
        // the new level.
        m_isAllowedToLerp = false;
        m_floatTempBarValue = 0;

        // Carry-over: with m_barMax 100 and m_target 130, m_target becomes 30 and is reported to
        // XPManager, and the bar later fills from 0 to 30.
        m_target = m_target - m_barMax;

        if (m_target < 0)
        {
            m_target = 0;
        }
        else
        {
            MonoSingleton<XPManager>.Instance.LeftOverXP((int)m_target);
        }

        // The requirement is read again after the old one is subtracted, so the next fill uses the
        // new level's size.
        m_barMax = MonoSingleton<XPManager>.Instance.GetNextLevelXPForLevel();
        SetText(m_barValue);
        SetInitBar();

        m_barValue = 0;
    }

    public bool GetHasLeveledUp()
    {
        return m_hasLeveledUp;
    }

    protected virtual void LevelUpEvent()
    {
        m_hasLeveledUp = true;
        // The flag halts Update's fill even when the object is inactive and no reward screen is
        // scheduled.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ShowRewardScreenAfterDelay(REWARD_SCREEN_DELAY));
        }
    }

    public void InterruptBar(System.Action callBack, bool popBackAfterDismiss = true)
    {
        // Ignored while an earlier callback is pending or a level-up is already showing.
        if (m_barInterruptCallback != null) return;
        if (m_hasLeveledUp) return;

        SetBarFlash(false);

        m_isAllowedToLerp = false;
        m_popBackAfterDismiss = popBackAfterDismiss;

        // The level-up check on the target sets the timing: with no level-up the callback runs
        // now, otherwise it waits for ReturnToScreen.
        if (!MonoSingleton<XPManager>.Instance.CheckLevelUp((int)m_target))
        {
            if (callBack != null)
            {
                callBack();
            }
        }
        else
        {
            m_barInterruptCallback = callBack;
        }
        
        // Jumps the accumulator to the target, clamped to the bar, so the next step in Update
        // continues from there and not from the old position.
        m_floatTempBarValue = Mathf.Clamp(m_target, 0, m_barMax);

        HandleXPBarAnimInterrupt();

        m_isAllowedToLerp = true;
    }

    public void ReturnToScreen()
    {
        // Clearing the flag lets Update resume filling toward any carried-over target.
        m_hasLeveledUp = false;

        if(MonoSingleton<XPManager>.Instance.HasUserHitLevelCap())
        {
            MonoSingleton<XPManager>.Instance.SetXPToLevelCap();
            SetText(MonoSingleton<XPManager>.Instance.GetXP());
            SetInitBar();
        }

        // With XP left over, the fill and its sound restart; with none, the particles are stopped
        // and hidden.
        if (m_target > m_barValue)
        {
            m_isAllowedToLerp = true;
            PlayLoopingXPSound();
        }
        else if (m_rewardBalls != null)
        {
            m_rewardBalls.Stop();
            m_rewardBalls.gameObject.SetActive(false);
        }

        // The screen is popped unless an interrupt asked to stay; the stored callback then runs
        // once and is cleared.
        if (m_popBackAfterDismiss || m_barInterruptCallback == null)
        {
            MonoSingleton<ScreenManager>.Instance.PopScreen();
        }

        if (m_barInterruptCallback != null)
        {
            m_barInterruptCallback();
            m_barInterruptCallback = null;
        }
        
    }

    protected override void Update()
    {
        base.Update();

        // Example: with a step of 4, the bar at 96 of 100 and a target of 130, the bar clamps to
        // 100 and CheckLevelUp receives 100.
        if (m_target > m_barValue)
        {
            if (m_isAllowedToLerp && !m_hasLeveledUp)
            {
                m_floatTempBarValue += m_numPerFrame;
                m_barValue = m_floatTempBarValue;

                m_barValue = Mathf.Clamp(m_barValue, 0, m_barMax);
                                
                HandleUpdateXP();

                MonoSingleton<XPManager>.Instance.CheckLevelUp((int)m_barValue);
            }
        }
        else
        {
            StopLoopingXPSound();
        }

        UpdateLoopingSFXVolume();
    }

    private void UpdateLoopingSFXVolume()
    {
        if (m_audioSource != null)
        {
            // Mutes rather than stops when audio or SFX is off or time is paused, and restores the
            // stored volume otherwise.
            if (!MonoSingleton<AudioManager>.Instance.AudioEnabled || !MonoSingleton<AudioManager>.Instance.SFXEnabled || Time.timeScale == 0f)
            {
                m_audioSource.volume = 0;
            }
            else
            {
                m_audioSource.volume = m_xpBarSFXVolume;
            }
        }
    }

    private void HandleXPBarAnimInterrupt()
    {
        // Draws the bar and text straight at m_target, skipping the animated fill.
        float normalisedXP = m_target / m_barMax;
        m_barAnim.Play(ANIM_XPBAR0TO100PERCENT, 0, normalisedXP);
        SetText(m_target);
    }

    private void HandleUpdateXP()
    {
        float normalisedXP = m_barValue / m_barMax;
        m_barAnim.Play(ANIM_XPBAR0TO100PERCENT, 0, normalisedXP);
        SetText(m_barValue);
    }

    private void UpdateToolTip()
    {
        int xpRemaining = 0;

        // XP still needed for the level, counted from the drawn value rather than the target.
        xpRemaining = m_barMax - (int)m_barValue;

        m_xpBarText.text = string.Format(TextManager.Get("XPBar.ToolTipText"), xpRemaining.ToString());
    }

    /// <summary>
    /// Reveals the tooltip, then hides it after the given seconds; the overload without a duration
    /// leaves it shown.
    /// </summary>
    public void ShowToolTip(float duration)
    {
        UpdateToolTip();

        m_toolTipAnim.PlayAnimation(ANIM_XPTOOLTIPREVEAL);
        StartCoroutine(HideToolTip(duration));
    }

    public void ShowToolTip()
    {
        UpdateToolTip();

        m_toolTipAnim.PlayAnimation(ANIM_XPTOOLTIPREVEAL);
    }

    private IEnumerator HideToolTip(float duration)
    {
        yield return new WaitForSeconds(duration);

        m_toolTipAnim.PlayAnimation(ANIM_XPTOOLTIPHIDE);
    }

    public float GetRemaining()
    {
        // XP still to animate: zero or negative once the bar has caught up with its target.
        return m_target - m_barValue;
    }
}
