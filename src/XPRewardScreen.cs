/*
 * Runs the XP prize screen: a gift box drops in and opens to show an item, and the player can swap
 * it once by watching an ad, equip it (sometimes behind an ad), or keep it without equipping.
 * Config picks the item, either the one passed in or one calculated by XPManager, fills in the
 * popup and plays the reveal. IntroAnimFinished starts the attract loop, and OnUnlockItemPressed
 * opens the box and sets up the buttons. The m_isUnlockAnimPlaying flag locks out button presses
 * while animations or ads run. Both the close and equip paths grant the item, bump the saved
 * unlock counter, send analytics, then play the exit animation before CloseCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UI;
using Evrario;
using Evrario.Market;
using Core.Utils;
using EvrarioObjects;
using Core.Analytics;
using Core.XP;
using Core.Ads;
using Core.Audio;
using Core.Notifications;
using Core.Localisation;

public class XPRewardScreen : UI.Screen
{

    /// <summary>
    /// Passed as the second argument to SendLocalNotification when the player keeps the item
    /// without equipping it.
    /// </summary>
    public const string INVENTORY = "inventory";

    const string REWARD_REROLL = "RewardReroll";
    const string REWARD_SCREEN_EQUIP_REWARD_AD = "customise_screen_equip_reward_ad";  

    const string ANIM_DEFAULT = "Default";

    const string AUDIO_REROLL_PRESSED = "AUDIO_XP_REROLL";
    const string AUDIO_EQUIP_PRESSED = "AUDIO_XP_CUSTOMIZE_ITEM_EQUIPPED";

    const string AUDIO_BACK = "AUDIO_XP_AUDIO_BACK";
    const string AUDIO_SELECT = "AUDIO_SFX_CONFIRM";
    const string AUDIO_NO_THANKS = "AUDIO_NO_THANKS";

    const string GIFT_BOX_FALLS = "GIFT_BOX_FALLS";
    const string GIFT_BOX_SQUEEZE = "GIFT_BOX_SQUEEZE";
    const string GIFT_BOX_OPEN = "GIFT_BOX_OPEN";

    /// <summary>
    /// Seconds that Invoke waits between the reroll press and showing the reroll ad.
    /// </summary>
    const float DELAY_AFTER_REROLL_BUTTON_PRESSED = 0.5f; 

    /// <summary>
    /// The integer value of each colour indexes the animation-name arrays below: YELLOW (0) picks
    /// the first name and PINK (1) picks the "Pink" variant.
    /// </summary>
    public enum BoxColours {
        YELLOW,
        PINK
    }

    /// <summary>
    /// Each of these four arrays needs exactly one entry per BoxColours value in enum order. A new
    /// colour without a matching entry in every array would throw IndexOutOfRangeException when its
    /// animation plays.
    /// </summary>
    string[] ANIM_XPREWARDSEQUENCEREVEAL = { "XPRewardSequenceReveal", "PinkXPRewardSequenceReveal"}; 
    string[] ANIM_XPBOXATTRACTLOOP = { "XPBoxAttractLoop", "PinkXPBoxAttractLoop" }; 
    string[] ANIM_REWARDOPEN = { "RewardOpen", "PinkRewardOpen" };
    string[] ANIM_XPREWARDSEQUENCEEXIT = { "XPRewardSequenceExit", "PinkXPRewardSequenceExit" };

    [SerializeField] Text m_cupName;
    [SerializeField] Image m_cupImage;
    [SerializeField] Text m_chanceText;
    [SerializeField] GameObject m_rerollButton;
    [SerializeField] GameObject m_laterButton;
    [SerializeField] GameObject m_noThanksButton;
    [SerializeField] GameObject m_equipButton;
    [SerializeField] GameObject m_equipButtonVideoIcon;
    [SerializeField] GameObject m_buttonsGroup;

    Action m_closeCallback;
    InventoryItem m_item;
    InventoryItemAccessor m_itemInfo;
    /// <summary>
    /// Set only when a reroll ad finishes. CloseCallback reads it only while m_rerolled is still
    /// true, which happens only after that success path.
    /// </summary>
    string m_oldClientIDOfReward = string.Empty;

    bool m_rerolled;
    bool m_didEquip;
    /// <summary>
    /// Input lock, set during the reveal, open and exit animations and while the equip ad is
    /// pending. Most button handlers ignore presses while it is true.
    /// </summary>
    bool m_isUnlockAnimPlaying;
    /// <summary>
    /// Stops the box from being opened twice. A reroll clears it so the newly revealed box can be
    /// tapped open again.
    /// </summary>
    bool m_hasOpened; 
    bool m_wasEquipLaterShown;
    bool m_watchVideoToEquip;
    bool m_shouldEquipBeFree;
    bool m_shouldShowReollButton;

    /// <summary>
    /// Stays YELLOW unless SetBoxColour runs before Config, because Config immediately uses it to
    /// choose the reveal animation.
    /// </summary>
    BoxColours m_boxColour; 

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Must be called before any button handler, since they all rely on m_item, m_itemInfo and the
    /// flags set here. m_shouldEquipBeFree is assigned before TryShowVideoEquipIcon so the icon
    /// reflects both the settings flag and the free-equip argument.
    /// </summary>
    public void Config(Action closeScreenCallBack, InventoryItem itemToGivePlayer = null, bool shouldEquipBeFree = false, bool showRerollButton = true) {
        GameSettings settings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
        GameSettings.XPSystemSettings xpSettings = settings.xpSystemSettings;
        m_watchVideoToEquip = xpSettings.watchVideoToEquip;
        m_shouldEquipBeFree = shouldEquipBeFree;
        TryShowVideoEquipIcon();
        m_closeCallback = closeScreenCallBack;

        m_shouldShowReollButton = showRerollButton;

        // Play prize falling sound
        MonoSingleton<AudioManager>.Instance.PlayOneShot(GIFT_BOX_FALLS); 

        UIEvents.SendXPRewardOpened();
        // If an item has not been passed to the context, use the XP Rewards Logic to calculate the correct item. 
        if (itemToGivePlayer == null) {
            m_item = MonoSingleton<XPManager>.Instance.CalculateItemToUnlock();
        }
        // Otherwise just populate the item with the item passed. 
        else {
            m_item = itemToGivePlayer; 
        }
        // If the item is valid, get the item information to populate the UI. 
        if (m_item != null) {
            m_itemInfo = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(m_item);
            ConfigPopUp(shouldEquipBeFree);
        }

        // The lock set next makes button presses do nothing until IntroAnimFinished clears it.
        m_uiAnimator.PlayAnimation(ANIM_XPREWARDSEQUENCEREVEAL[(int)m_boxColour], IntroAnimFinished);
        m_isUnlockAnimPlaying = true; 
    }

    public void SetBoxColour(BoxColours boxColour) {
        m_boxColour = boxColour;
    }

    /// <summary>
    /// Compares the saved "number_of_prize_unlocks" count with delayLaterButtonForXLevels. For
    /// example, with a delay of 3 and 2 past unlocks, the later button and video icon are hidden
    /// and m_wasEquipLaterShown is false, so OnEquipPressed equips without an ad. With 3 unlocks,
    /// the later button shows.
    /// </summary>
    void TryShowLaterButton() {
        GameSettings settings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
        GameSettings.XPSystemSettings xpSettings = settings.xpSystemSettings;
        long unlocks = SaveDataManager.GetLong("number_of_prize_unlocks", 0);

        if (unlocks >= xpSettings.delayLaterButtonForXLevels) {
            SetLaterButtonActive(true);
            m_wasEquipLaterShown = true;

        } else {
            SetLaterButtonActive(false);
            m_wasEquipLaterShown = false;
            if (m_equipButtonVideoIcon != null) {
                m_equipButtonVideoIcon.SetActive(false);
            }
        }
    }

    void SetLaterButtonActive(bool active) {
        if (m_laterButton != null) {
            m_laterButton.SetActive(active);
        }
    }

    /// <summary>
    /// The video icon is shown only when the settings require a video to equip, this item is not
    /// free, and no-ads has not been purchased.
    /// </summary>
    void TryShowVideoEquipIcon() {
        // Set watch video to equip if item isn't free
        if (m_equipButtonVideoIcon != null) {
            if (m_watchVideoToEquip && !m_shouldEquipBeFree) {
                bool hasPurchasedNoAds = MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds();
                if (hasPurchasedNoAds) {
                    m_equipButtonVideoIcon.SetActive(false);
                } else {
                    m_equipButtonVideoIcon.SetActive(true);
                }
            } else {
                m_equipButtonVideoIcon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The rarity is looked up by the item's clientID, and the localized
    /// "XPRewardScreen.RarityItem" template is formatted with the localized rarity name and
    /// category name.
    /// </summary>
    void ConfigPopUp(bool shouldEquipBeFree) {
        m_shouldEquipBeFree = shouldEquipBeFree;
        m_cupImage.sprite = m_itemInfo.displayImage;
        m_cupName.text = TextManager.Get(m_itemInfo.localisationKey);
        ItemRarity itemRarity = MonoSingleton<InventoryItemManager>.Instance.GetInventoryItemRarietyWithClientID(m_itemInfo.clientID);
        string chanceText = string.Format(TextManager.Get("XPRewardScreen.RarityItem"), TextManager.Get(itemRarity.name), TextManager.Get(m_itemInfo.categoryLocalisationKey));
        m_chanceText.text = chanceText; 

        TryShowVideoEquipIcon();
    }

    /// <summary>
    /// With no connection it shows the no-connection popup and stops. A reroll can start only once
    /// per screen and not while an animation runs. Invoke finds ShowRerollAd by its string name, so
    /// renaming that method breaks the delayed ad.
    /// </summary>
    public void OnRerollPressed() {
        bool hasInternet = Application.internetReachability != NetworkReachability.NotReachable;
        if (!hasInternet) {
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
            return; 
        }
        if (!m_rerolled && !m_isUnlockAnimPlaying) {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AUDIO_REROLL_PRESSED);
            m_rerolled = true; 
            m_hasOpened = false;
            Invoke("ShowRerollAd", DELAY_AFTER_REROLL_BUTTON_PRESSED);
        }
    }

    void ShowRerollAd() {
        MonoSingleton<AdsManager>.Instance.ShowUserRequestedAd(OnAdFinished, REWARD_REROLL);
    }

    /// <summary>
    /// On Finished it calls CalculateItemToUnlock with the current clientID and true, then shows
    /// the new item as free to equip and replays the reveal without a callback, so the attract loop
    /// is not restarted. On Skipped or any other result it clears m_rerolled. In every case the
    /// reroll button is hidden afterwards.
    /// </summary>
    void OnAdFinished(AdsManager.VideoResult result) {
        switch (result) {
            case AdsManager.VideoResult.Finished:
                m_oldClientIDOfReward = m_item.clientID;
                m_item = MonoSingleton<XPManager>.Instance.CalculateItemToUnlock(m_oldClientIDOfReward, true);
                m_itemInfo = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(m_item);
                ConfigPopUp(true);

                m_isUnlockAnimPlaying = false; 
                m_uiAnimator.PlayAnimation(ANIM_XPREWARDSEQUENCEREVEAL[(int)m_boxColour]);
                break;

            case AdsManager.VideoResult.Skipped:
            default:
                m_rerolled = false;
                m_isUnlockAnimPlaying = false; 
                break;
        }
        m_rerollButton.SetActive(false);
    }

    /// <summary>
    /// Returns whether the reroll button ended up visible. For example, with only 1 item left to
    /// unlock the button stays hidden. It also needs the config to allow it, no earlier reroll, a
    /// connection, and the AdsManager agreeing the reroll ad can show.
    /// </summary>
    bool TryShowReRoll() {
        if (!m_shouldShowReollButton) {
            m_rerollButton.SetActive(false);
            return false;
        }

        int leftToUnlock = MonoSingleton<XPManager>.Instance.NumberOfItemsLeftToUnlock();
        if (leftToUnlock > 1 && !m_rerolled && Application.internetReachability != NetworkReachability.NotReachable) {
            bool canShow = false;
            canShow = MonoSingleton<AdsManager>.Instance.CanShowUserRequestedAd(REWARD_REROLL);
            m_rerollButton.SetActive(canShow);
            return canShow;
        } else {
            m_rerollButton.SetActive(false);
            return false;
        }
    }

    /// <summary>
    /// In two-stage mode the reroll and no-thanks buttons come first, but only when a reroll is
    /// actually available. Otherwise the single-screen layout is used.
    /// </summary>
    void InitButtons() {
		GameSettings settings = MonoSingleton<GameSettingsManager> .Instance.GetGameSettings ();
		GameSettings.XPSystemSettings xpSettings = settings.xpSystemSettings;
		if (xpSettings.twoStageUnlockReroll){
			if (TryShowReRoll ()) {
				SetButtonsToTwoScreenFlow();
			} else {
				SetButtonsToOneScreenFlow();
			}
		} else {
			SetButtonsToOneScreenFlow ();
		}
    }

    /// <summary>
    /// The equip button is always shown here, while the later and reroll buttons follow their own
    /// checks. Unlike the two-screen flow, missing references are tolerated.
    /// </summary>
    void SetButtonsToOneScreenFlow() {
        if (m_noThanksButton != null) {
            m_noThanksButton.SetActive(false);
        }
        TryShowLaterButton();
        if (m_equipButton != null) {
            m_equipButton.SetActive(true);
        }
        TryShowReRoll();

        if (m_buttonsGroup != null) {
            m_buttonsGroup.SetActive(true);
        }
    }

    /// <summary>
    /// No null checks, so all three button references must be assigned in the inspector. The reroll
    /// button's visibility is left as TryShowReRoll set it.
    /// </summary>
    void SetButtonsToTwoScreenFlow() {
        m_noThanksButton.SetActive(true);
        m_equipButton.SetActive(false);
        m_laterButton.SetActive(false);
    }

    /// <summary>
    /// The lock stays set until the open animation calls RewardOpenLoop. Buttons are set up right
    /// away so they are ready when it ends.
    /// </summary>
    public void OnUnlockItemPressed() {
        if (!m_isUnlockAnimPlaying && !m_hasOpened){
            // Play box open noise
            MonoSingleton<AudioManager>.Instance.PlayOneShot(GIFT_BOX_SQUEEZE);
            m_hasOpened = true;
            m_isUnlockAnimPlaying = true; 
            m_uiAnimator.PlayAnimation(ANIM_REWARDOPEN[(int)m_boxColour], RewardOpenLoop);
            InitButtons();
        }
    }

    /// <summary>
    /// Sends "prize_awarded" with five parameters. unlock_offered reports "two_step" or "default"
    /// from the same setting that InitButtons uses.
    /// </summary>
    void SendRewardAnalytics(string clientID, bool equip, bool wasLaterShown) {
        GameSettings settings = MonoSingleton<GameSettingsManager> .Instance.GetGameSettings ();
        GameSettings.XPSystemSettings xpSettings = settings.xpSystemSettings;
        Dispatcher.Param[] parms = new Dispatcher.Param[5];
        parms[0] = new Dispatcher.Param {name = "xp_level", value = MonoSingleton<XPManager>.Instance.GetLevel()};
        parms[1] = new Dispatcher.Param {name = "product_id", value = clientID};
        parms[2] = new Dispatcher.Param {name = "equip", value = (equip ? 1 : 0)};
        parms[3] = new Dispatcher.Param {name = "later_shown", value = (wasLaterShown ? 1 : 0)};
		string unlockOffered = "default";
		if (xpSettings.twoStageUnlockReroll){
			unlockOffered = "two_step";
		}
		parms [4] = new Dispatcher.Param { name = "unlock_offered", value = unlockOffered };
        Dispatcher.SendEvent("prize_awarded", parms);
    }

    /// <summary>
    /// Sent from CloseCallback after a completed reroll, pairing the replaced item's ID with the
    /// one finally kept.
    /// </summary>
    void SendRerollAnalyticEvents(string clientIDOld, string clientIDNew, bool equip) {
        GameSettings settings = MonoSingleton<GameSettingsManager> .Instance.GetGameSettings ();
        GameSettings.XPSystemSettings xpSettings = settings.xpSystemSettings;
        Dispatcher.Param[] parms = new Dispatcher.Param[4];
        parms[0] = new Dispatcher.Param {name = "product_id_new", value = clientIDNew};
        parms[1] = new Dispatcher.Param {name = "product_id_old", value = clientIDOld};
        parms[2] = new Dispatcher.Param {name = "equip", value = (equip ? 1 : 0)};
		string unlockOffered = "default";
		if (xpSettings.twoStageUnlockReroll){
			unlockOffered = "two_step";
		}
		parms[3] = new Dispatcher.Param {name = "unlock_offered", value = unlockOffered};
        Dispatcher.SendEvent("prize_reroll", parms);
    }


    /// <summary>
    /// Second step of the two-stage flow: it swaps the reroll and no-thanks buttons for the equip
    /// and later buttons.
    /// </summary>
    public void OnNoThanksPressed() {
        if (!m_isUnlockAnimPlaying) {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AUDIO_NO_THANKS);
            m_rerollButton.SetActive(false);
            m_noThanksButton.SetActive(false);
            TryShowLaterButton();
            m_equipButton.SetActive(true);
            m_buttonsGroup.SetActive(true);
        }
    }

    /// <summary>
    /// Keeping the item still grants it, counts the unlock and sends a local notification. The lock
    /// is never released here, so no further presses register before the exit animation hands off
    /// to CloseCallback.
    /// </summary>
    public void OnClosePressed() {
        if (!m_isUnlockAnimPlaying) {
            m_isUnlockAnimPlaying = true;
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AUDIO_BACK);
            m_didEquip = false;
            SendRewardAnalytics(m_itemInfo.clientID, m_didEquip, m_wasEquipLaterShown);
            MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction(m_item.code, 1);
            IncNumberOfPrizeUnlocks();
            MonoSingleton<NotificationRefresher>.Instance.SendLocalNotification(m_item.clientID, INVENTORY);
            m_uiAnimator.PlayAnimation(ANIM_XPREWARDSEQUENCEEXIT[(int)m_boxColour], CloseCallback);
        }
    }

    /// <summary>
    /// Read-increment-write of the saved counter, which defaults to 0, so the first unlock stores
    /// 1. TryShowLaterButton reads this value on later screens.
    /// </summary>
    void IncNumberOfPrizeUnlocks() {
        long unlocks = SaveDataManager.GetLong("number_of_prize_unlocks", 0);
        unlocks++;
        SaveDataManager.SetLong("number_of_prize_unlocks", unlocks);
    }

    /// <summary>
    /// The reroll event is sent only if a reroll ad finished, and it is sent after "prize_awarded".
    /// A null close callback is skipped.
    /// </summary>
    void CloseCallback() {
        UIEvents.SendXPRewardClosed();
        if (m_rerolled) {
            SendRerollAnalyticEvents(m_oldClientIDOfReward, m_item.clientID, m_didEquip);
        }
        if (m_closeCallback != null) {
            m_closeCallback();
        }
    }

    /// <summary>
    /// An ad is shown only when the settings require it, the later button was shown, no-ads was not
    /// bought, there is a connection, the ad can show and the item is not free. Otherwise the item
    /// is equipped at once.
    /// </summary>
    public void OnEquipPressed() {
        if (!m_isUnlockAnimPlaying) {
            m_isUnlockAnimPlaying = true;
            // Play preview equip sound
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AUDIO_EQUIP_PRESSED);

            // Should we show the video
            bool hasPurchasedNoAds = false;
            hasPurchasedNoAds = MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds();

            bool hasInternet = Application.internetReachability != NetworkReachability.NotReachable;

            if (m_watchVideoToEquip && m_wasEquipLaterShown && !hasPurchasedNoAds && hasInternet) {
                if (MonoSingleton<AdsManager>.Instance.CanShowUserRequestedAd(REWARD_SCREEN_EQUIP_REWARD_AD) && !m_shouldEquipBeFree) {
                    MonoSingleton<AdsManager>.Instance.ShowUserRequestedAd(OnVideoToEquipAdFinished, REWARD_SCREEN_EQUIP_REWARD_AD);
                } else {
                    EquipItem();
                }
            } else {
                EquipItem();
            }
        }
    }

    /// <summary>
    /// Skipped releases the lock without equipping, so the player can press equip or close again.
    /// Finished and any other result both equip the item.
    /// </summary>
    void OnVideoToEquipAdFinished(AdsManager.VideoResult result) {
        switch (result) {
            case AdsManager.VideoResult.Finished:
                EquipItem();
                break;
            case AdsManager.VideoResult.Skipped:
                m_isUnlockAnimPlaying = false;
                break;
            default:
                EquipItem();
                break;
        }
    }

    /// <summary>
    /// Does the same granting and counting as OnClosePressed, then equips the item and reports its
    /// category. The lock stays set until CloseCallback.
    /// </summary>
    void EquipItem() {
        m_didEquip = true;
        SendRewardAnalytics(m_itemInfo.clientID, m_didEquip, m_wasEquipLaterShown);
        MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction(m_item.code, 1);
        IncNumberOfPrizeUnlocks();
        MonoSingleton<InventoryItemThemeManager>.Instance.EquipItem(m_item);
        m_uiAnimator.PlayAnimation(ANIM_XPREWARDSEQUENCEEXIT[(int)m_boxColour], CloseCallback);
        string category = m_itemInfo.category; 
        UIEvents.SendXPRewardEquip(category);
        Dispatcher.SendEvent("costmetics_changed", "location", "game");
    }

    /// <summary>
    /// Callback for the box-open animation. Clearing the lock here is what makes the buttons
    /// respond.
    /// </summary>
    public void RewardOpenLoop() {
        m_isUnlockAnimPlaying = false; 
    }

    /// <summary>
    /// Callback for the reveal animation started in Config. It starts the looping attract animation
    /// and unlocks input so the box can be tapped.
    /// </summary>
    public void IntroAnimFinished() {
        m_uiAnimator.PlayAnimation(ANIM_XPBOXATTRACTLOOP[(int)m_boxColour]);
        m_isUnlockAnimPlaying = false; 
    }

}
