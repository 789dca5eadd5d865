/*
 * Coordinates every ad shown by the game through one Unity singleton that wraps an ads provider
 * object. Init subscribes handlers to the provider's static interstitial, banner and
 * rewarded-video events, and those handlers turn them into caller callbacks, analytics events and
 * game events. Whether ads appear depends on m_adsEnabled (from the no-ads purchase check), the
 * banner flag, and a free no-ads window stored as epoch milliseconds. Delegates set by other code
 * can replace interstitials and banners with cross-promotion content. Audio is muted from
 * OnAdStarted until OnAdFinished, and each rewarded request ends in a VideoResult built from
 * reward and close events that may arrive in either order.
 */
namespace Core.Ads
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;


	public class AdsManager : Core.Utils.MonoSingleton<AdsManager>
	{
		private AdsProviderBase m_adsProvider = null;
	   
		public enum BannerPosition
		{
			TOP = 1,
			BOTTOM = 2,
		}

		public enum VideoResult
		{
			Failed = 0,
			FailedNoInternet = 1,
			Skipped = 2,
			Finished = 3,
		}
		/// <summary>
		/// Seconds WaitRewardAdSkipped waits after a close with no reward before reporting Skipped,
		/// so a reward event that arrives a little late can still count.
		/// </summary>
		private const float REWARD_FAILED_WAIT = 2f;
		/// <summary>
		/// Seconds before an interstitial load is retried after a failure; also the starting and
		/// reset value of the banner back-off delay.
		/// </summary>
		private const float AD_RELOAD_WAIT_TIME = 5f;

		/// <summary>
		/// Provider error code that RewardedVideoAdShowFailedEvent reports as FailedNoInternet
		/// instead of Failed.
		/// </summary>
		private const int ERROR_CODE_NO_INTERNET = 520;

		//------------------------------------------
		// Private variables
		//------------------------------------------
		private ScreenOrientation m_lastOrientation = ScreenOrientation.Portrait;
		/// <summary>
		/// Callback for the pending rewarded request; each handler that delivers a result sets it
		/// to null, so later events for the same ad deliver nothing.
		/// </summary>
		private Action<VideoResult> m_userRequestedVideoCallback = null;
		/// <summary>
		/// Non-null while a provider interstitial is pending; TryToShowInterstitial refuses new
		/// requests until the close, show-fail or load-fail handler calls and clears it.
		/// </summary>
		private Action m_interstitialCallback;
		/// <summary>
		/// Audio state captured by OnAdStarted so that OnAdFinished can restore it.
		/// </summary>
		private bool m_wasAudioEnabled = false;
		private bool m_adStarted = false;
		private bool m_adsEnabled = true;
		private bool m_bannerAdsEnabled = true;
		private string m_currentInterstitialLocation = null;
		/// <summary>
		/// This flag and m_rewardAdClosed record which of the reward and close events came first;
		/// the second event sees the other's flag and reports Finished.
		/// </summary>
		private bool m_rewardAdRewarded = false;
		private bool m_rewardAdClosed = false;
		private bool m_crossPromotionInterstitialActive = false;
		private string m_currentAdRewardLocation = null;
		/// <summary>
		/// End of the free no-ads window in epoch milliseconds; zero or less means no window.
		/// </summary>
		private long m_freeNoAdsEndTime = 0;
		/// <summary>
		/// Current banner retry delay in seconds; WaitLoadBanner doubles it after each wait and
		/// BannerAdLoadedEvent resets it.
		/// </summary>
		private float m_adReloadTime = AD_RELOAD_WAIT_TIME;
		/// <summary>
		/// True while a banner load or cross-promotion banner is in progress or showing; LoadBanner
		/// does nothing while it is set.
		/// </summary>
		private bool m_bannerLoadingOrShowing = false;
		private bool m_bannerLoaded = false;
		/// <summary>
		/// Kept so that a new rewarded request can stop a pending skip check from an earlier ad.
		/// </summary>
		private IEnumerator m_skippedWaitCoroutine = null;
		/// <summary>
		/// Kept so that a new banner failure restarts the wait instead of running two retry timers.
		/// </summary>
		private IEnumerator m_waitLoadBannerCoroutine = null;

		//------------------------------------------
		// Public variables
		//------------------------------------------
		public delegate bool CanShowIntersitialAtLocation(string location);
		public delegate bool CanShowCrossPromotionInterisital();
		public delegate void ShowCrossPromotionInterisital(Action closeCallback, string location);
		public delegate void CrossPromotionInterstitialOtherAdsShown();
		public delegate bool IsCrossPromoInterstitialCoolingDown();
		public delegate bool CanShowCrossPromotionBanner();
		/// <summary>
		/// Receives a finish and a fail callback; both clear the banner-in-progress flag and call
		/// LoadBanner again.
		/// </summary>
		public delegate void ShowCrossPromotionBanner(Action finishCallback, Action failCallback);
		public delegate void DestroyCrossPromotionBanner();

		//------------------------------------------
		// Private delegates
		//------------------------------------------
		CanShowIntersitialAtLocation m_canShowIntersitialAtLocation = null;

		/// <summary>
		/// Invoked only after m_canShowCrossPromotionIntersitial returns true, so it needs to be
		/// set whenever that delegate can return true.
		/// </summary>
		ShowCrossPromotionInterisital m_showCrossPromotionIntersitial = null;
		/// <summary>
		/// Init sets this to DefaultCrossPromotionCall, which returns false, so cross-promotion
		/// interstitials stay off until SetCrossPromotionInterstialDelegates replaces it.
		/// </summary>
		CanShowCrossPromotionInterisital m_canShowCrossPromotionIntersitial = null;
		CrossPromotionInterstitialOtherAdsShown m_crossPromotionIntersitialOtherAddShown = null;
		IsCrossPromoInterstitialCoolingDown m_isCrossPromotionInterstittialCoolingDown = null;

		ShowCrossPromotionBanner m_showCrossPromotionBanner = null;
		CanShowCrossPromotionBanner m_canShowCrossPromotionBanner = null;
		DestroyCrossPromotionBanner m_destroyCrossPromotionBanner = null;

		/// <summary>
		/// While no filter is set, TryToShowInterstitial never shows anything and always returns
		/// false.
		/// </summary>
		public void SetCanShowIntersitialAtLocationDelegate(CanShowIntersitialAtLocation canShowIntersitialAtLocationDelegate)
		{
			m_canShowIntersitialAtLocation = canShowIntersitialAtLocationDelegate;
		}

		public void SetCrossPromotionInterstialDelegates(ShowCrossPromotionInterisital showCrossPromotionDelegate,
													 CanShowCrossPromotionInterisital canShowCrossPromotionInterstitial,
													 CrossPromotionInterstitialOtherAdsShown otherAdShown,
													 IsCrossPromoInterstitialCoolingDown isCrossPromotionInterstitialCoolingDown)
		{
			m_showCrossPromotionIntersitial = showCrossPromotionDelegate;
			m_canShowCrossPromotionIntersitial = canShowCrossPromotionInterstitial;
			m_crossPromotionIntersitialOtherAddShown = otherAdShown;
			m_isCrossPromotionInterstittialCoolingDown = isCrossPromotionInterstitialCoolingDown;
		}

		public void SetCrossPromotionBannerDelegates(ShowCrossPromotionBanner showCrossPromoBanner,
												 CanShowCrossPromotionBanner canShowCrossPromoBanner,
												 DestroyCrossPromotionBanner destroyCrossPromoBanner)
		{
			m_showCrossPromotionBanner = showCrossPromoBanner;
			m_canShowCrossPromotionBanner = canShowCrossPromoBanner;
			m_destroyCrossPromotionBanner = destroyCrossPromoBanner;
		}
	   
		public bool AdStarted
		{
			get { return m_adStarted; }
		}
		/// <summary>
		/// Installs the false-returning cross-promotion defaults, creates the provider and
		/// initialises it on this GameObject, then subscribes to the provider's static events and
		/// to the market and inventory fetch events that recompute whether ads are enabled.
		/// </summary>
		protected override void Init()
		{
			m_canShowCrossPromotionIntersitial = DefaultCrossPromotionCall;
			m_isCrossPromotionInterstittialCoolingDown = DefaultCrossPromotionCall;
			m_canShowCrossPromotionBanner = DefaultCrossPromotionCall;

			m_adsProvider = new AdsProviderIronSource();

			m_adsProvider.Init(this.gameObject);
			AdsProviderBase.onInterstitialAdReadyEvent += InterstitialReadyEvent;
			AdsProviderBase.onInterstitialAdLoadFailedEvent += InterstitialLoadFailedEvent;
			AdsProviderBase.onInterstitialAdShowSucceededEvent += InterstitialShowSuccessEvent;
			AdsProviderBase.onInterstitialAdShowFailedEvent += InterstitialShowFailEvent;
			AdsProviderBase.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
			AdsProviderBase.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
			AdsProviderBase.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;

			AdsProviderBase.onBannerAdLoadedEvent += BannerAdLoadedEvent;
			AdsProviderBase.onBannerAdLoadFailedEvent += BannerAdLoadFailedEvent;
			AdsProviderBase.onBannerAdClickedEvent += BannerAdClickedEvent;
			AdsProviderBase.onBannerAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
			AdsProviderBase.onBannerAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
			AdsProviderBase.onBannerAdLeftApplicationEvent += BannerAdLeftApplicationEvent;

			AdsProviderBase.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
			AdsProviderBase.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
			AdsProviderBase.onRewardedVideoAdStartedEvent += RewardedVideoStartEvent;
			AdsProviderBase.onRewardedVideoAdEndedEvent += RewardedVideoEndEvent;
			AdsProviderBase.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
			AdsProviderBase.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
			AdsProviderBase.onRewardedVideoAdClickedEvent += RewardedVideoClickedEvent;
			AdsProviderBase.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
			
			Core.Events.MarketEvents.ProductsFetched += HandleProductsFetched;
			Core.Events.InventoryEvents.InventoryFetched += HandleInventoryFetched;
		}

		bool DefaultCrossPromotionCall()
		{
			return false;
		}

		/// <summary>
		/// The purchase state can change once products are known, so ads are enabled or disabled
		/// again and LoadBanner then starts or removes the banner to match.
		/// </summary>
		void HandleProductsFetched()
		{
			SetAdsEnabled(!Core.Utils.MonoSingleton < Evrario.Market.ProductManager >.Instance.HasPurchasedNoAds());

			LoadBanner();
		}

		void HandleInventoryFetched()
		{
			SetAdsEnabled(!Core.Utils.MonoSingleton < Evrario.Market.ProductManager >.Instance.HasPurchasedNoAds());
			LoadBanner();
		}

		protected override void Start()
		{
			base.Start();

			SetAdsEnabled(!Core.Utils.MonoSingleton<Evrario.Market.ProductManager>.Instance.HasPurchasedNoAds());
		}

		/// <summary>
		/// If bool is true, check device to see if it is slow
		/// </summary>
		public void EnableBannerAds(bool enabled)
		{
			// On slow devices a request to enable becomes a disable; LoadBanner runs only when the
			// resulting value differs from the current one.
			if (enabled)
			{
				enabled = !Core.Utils.SlowDeviceCheck.IsSlowDevice();
			}

			if (enabled != m_bannerAdsEnabled)
			{
				m_bannerAdsEnabled = enabled;
				LoadBanner();
			}
		}

		public AdsProviderBase GetAdProvider()
		{
			return m_adsProvider;
		}

		public bool AreBannerAdsEnabled()
		{
			return m_bannerAdsEnabled;
		}

		protected override void OnEnable()
		{
			m_adsProvider.OnEnable();
		}

		protected override void OnDisable()
		{
			m_adsProvider.OnDisable();
		}

		/// <summary>
		/// Locks rotation at start, restoring m_lastOrientation, which is Portrait until
		/// UnlockScreen records another.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			LockScreen();
		}
		
		public bool IsCrossPromotionInterstitialActive()
		{
			return m_crossPromotionInterstitialActive;
		}
		
		//----------------------------------------------
		// Ads
		//----------------------------------------------
		public void LoadInterstitial()
		{
			m_adsProvider.LoadInterstitial();
		}

		public bool IsInterstitialReady()
		{
			return m_adsProvider.isInterstitialReady();
		}

		/// <summary>
		/// Returns true only when an ad or cross-promotion starts, and onFinish then runs when it
		/// ends; on each false return onFinish runs at once, so the caller can always continue from
		/// onFinish.
		/// </summary>
		public bool TryToShowInterstitial(string location, Action onFinish = null)
		{
			if (m_interstitialCallback != null)
			{
				if (onFinish != null)
				{
					onFinish();
				}
				return false;
			}

			// Every gate must pass: ads enabled, a location filter that allows this location, and
			// no active free no-ads window.
			if (m_adsEnabled &&
				m_canShowIntersitialAtLocation != null &&
				m_canShowIntersitialAtLocation(location) &&
				!DoesUserHaveFreeAdTime())
			{
				// A null or empty location skips the provider's placement cap check.
				if (string.IsNullOrEmpty(location) || !m_adsProvider.isInterstitialPlacementCapped(location))
				{
					m_currentInterstitialLocation = location;

					// A cross-promotion is chosen over a provider ad whenever it is allowed and
					// not cooling down, even if the provider ad is ready.
					bool shouldShowCrossPromotion = m_canShowCrossPromotionIntersitial() && !m_isCrossPromotionInterstittialCoolingDown();
					bool interstetialReady = m_adsProvider.isInterstitialReady();

					// Starts a load for the next request even when a cross-promotion is about to
					// be shown.
					if (!interstetialReady)
					{
						m_adsProvider.LoadInterstitial();
					}
			
					if (shouldShowCrossPromotion || interstetialReady)
					{
						if (shouldShowCrossPromotion)
						{
							m_crossPromotionInterstitialActive = true;
							Core.Events.AdEvents.SendCrossPromotionAdStartedShowEvent();
							// The wrapper clears the active flag and sends the shown event before
							// the caller's onFinish runs.
							m_showCrossPromotionIntersitial(() => { CrossPromotionFinished(onFinish); }, location);
						}
						else
						{
							// Stored before the show call so that the close or fail handlers can
							// release the caller.
							m_interstitialCallback = onFinish;
							m_adsProvider.showInterstitial(location);
							AnalyticUAEvents.TryToSendEventYAdsWatchedInXHours();
							AnalyticUAEvents.TryToSendEventYInterAdsWatchedInXHours();

							//Order is important otherwise cross promo will try to cross promo itself
							if (m_crossPromotionIntersitialOtherAddShown != null)
							{
								m_crossPromotionIntersitialOtherAddShown();
							}
						}
						Core.Events.AdEvents.SendAdStartedShowEvent();
						return true;
					}
				}
			}

			// Reached only when nothing was shown; "not loaded" is logged only if the gates passed
			// and the provider was not ready.
			if (m_canShowIntersitialAtLocation != null &&
			   m_canShowIntersitialAtLocation(location) &&
			   m_adsEnabled &&
			   !DoesUserHaveFreeAdTime() &&
			   !m_adsProvider.isInterstitialReady())
			{
				Core.Analytics.Dispatcher.SendEvent("ad_interstitial_not_loaded", "location", location);
			}

			if (onFinish != null)
			{
				onFinish();
			}
			
			return false;
		}

		void CrossPromotionFinished(Action action)
		{
			m_crossPromotionInterstitialActive = false;
			Core.Events.AdEvents.SendCrossPromotionAdShownEvent();
			if (action != null)
			{
				action();
			}
		}
			
		//----------------------------------------------
		// Rewarded Ads
		//----------------------------------------------
		public bool CanShowUserRequestedAd(string location)
		{
			return m_adsProvider.isRewardedVideoAvailable(location);
		}

		/// <summary>
		/// Stops any pending skip check and clears both reward flags, so that a close from an
		/// earlier ad cannot resolve this request, then mutes audio before showing. Availability is
		/// checked separately through CanShowUserRequestedAd.
		/// </summary>
		public void ShowUserRequestedAd(Action<VideoResult> onFinish, String location)
		{
			m_currentAdRewardLocation = location;
			Core.Analytics.Dispatcher.SendEvent("ad_reward_displayed", "location", m_currentAdRewardLocation);

			if (m_skippedWaitCoroutine != null)
			{
				StopCoroutine(m_skippedWaitCoroutine);
				m_skippedWaitCoroutine = null;
				m_rewardAdClosed = false;
				m_rewardAdRewarded = false;
			}

			OnAdStarted();

			m_userRequestedVideoCallback = onFinish;
			Core.Events.AdEvents.SendAdStartedShowEvent();

			m_adsProvider.showRewardedVideo(location);
			AnalyticUAEvents.TryToSendEventYAdsWatchedInXHours();
			AnalyticUAEvents.TryToSendEventYRewardAdsWatchedInXHours();
		}

		private void OnApplicationPause(bool isPaused)
		{
			m_adsProvider.onApplicationPause(isPaused);
		}
		
		public bool GetAdsEnabled()
		{
			return m_adsEnabled;
		}

		/// <summary>
		/// Disabling also removes the banner; enabling does not load one, which is left to
		/// LoadBanner callers.
		/// </summary>
		void SetAdsEnabled(bool enabled)
		{
			m_adsEnabled = enabled;
			Core.Events.AdEvents.SendAdsAvailableEvent(m_adsEnabled);
			if(!m_adsEnabled)
			{
				DestroyBanner();
			}
		}

		public void OnPurchasedNoAds()
		{
			SetAdsEnabled(false);
		}
				
		/// <summary>
		/// A second call before OnAdFinished is ignored, so the saved audio state remains the one
		/// from before the first ad.
		/// </summary>
		public void OnAdStarted()
		{
			if (m_adStarted)
			{
				return;
			}
			m_adStarted = true;
			m_wasAudioEnabled = Core.Audio.AudioManager.Instance.AudioEnabled;
			Core.Audio.AudioManager.Instance.SetAudioEnable(false, false, false);
		}

		/// <summary>
		/// Does nothing unless OnAdStarted ran first; restores the saved audio state and resumes
		/// the music channel.
		/// </summary>
		public void OnAdFinished()
		{
			if (!m_adStarted)
			{
				return;
			}
			m_adStarted = false;
			Core.Audio.AudioManager.Instance.SetAudioEnable(m_wasAudioEnabled, false, false);
			Core.Audio.AudioManager.Instance.UnpauseChannel(Core.Audio.AudioManager.CHANNEL_MUSIC, 0.0f);
		}

		/// <summary>
		/// Records the current orientation and allows landscape while an ad shows; LockScreen turns
		/// landscape autorotation off again and restores that orientation.
		/// </summary>
		public void UnlockScreen()
		{
			m_lastOrientation = UnityEngine.Screen.orientation;
			UnityEngine.Screen.autorotateToLandscapeRight = true;
			UnityEngine.Screen.autorotateToLandscapeLeft = true;
		}

		public void LockScreen()
		{
			UnityEngine.Screen.autorotateToLandscapeRight = false;
			UnityEngine.Screen.autorotateToLandscapeLeft = false;
			UnityEngine.Screen.orientation = m_lastOrientation;
		}
		
		public void SetConsent(bool consented)
		{
			try
			{
				// Any exception thrown by the provider is caught and ignored.
				m_adsProvider.SetConsent(consented);
			}
			catch
			{
			}
		}
		
		//----------------------------------------------
		// Banner
		//----------------------------------------------
		public void LoadBanner()
		{
			// When every gate passes and no banner is in progress, any loaded banner is removed
			// and a cross-promotion or provider banner is started; when a gate fails the banner is
			// removed. Success and failure callbacks clear the flag and call back here, so banners
			// keep being replaced.
			if(m_adsEnabled && m_bannerAdsEnabled && !DoesUserHaveFreeAdTime())
			{
				if(!m_bannerLoadingOrShowing)
				{
					if(m_bannerLoaded)
					{
						DestroyBanner();
					}

					bool showCustomBanner = m_canShowCrossPromotionBanner();
					if (showCustomBanner)
					{
						m_showCrossPromotionBanner(BannerDisplayedSuccess, FailedLoadCrossPromoBanner);
					}
					else
					{
						m_adsProvider.loadBanner();
					}

					m_bannerLoadingOrShowing = true;
				}
			}
			else
			{
				DestroyBanner();
			}
		}

		public void SetBannerPosition(BannerPosition pos)
		{
			m_adsProvider.SetBannerPosition(pos);
		}

		/// <summary>
		/// Removes both the provider and the cross-promotion banner and clears the in-progress
		/// flag, so the next LoadBanner can start a new one.
		/// </summary>
		public void DestroyBanner()
		{
			m_adsProvider.destroyBanner();
			m_bannerLoaded = false;

			if (m_destroyCrossPromotionBanner != null)
			{
				m_destroyCrossPromotionBanner();
			}
			
			m_bannerLoadingOrShowing = false;
		}
		
		/// <summary>
		/// Runs when a cross-promotion banner finishes or a provider banner screen is dismissed,
		/// and requests the next banner.
		/// </summary>
		private void BannerDisplayedSuccess()
		{
			m_bannerLoadingOrShowing = false;
			LoadBanner();
		}

		private void FailedLoadCrossPromoBanner()
		{
			m_bannerLoadingOrShowing = false;
			LoadBanner();
		}

		/// <summary>
		/// Restarts the back-off timer so that only one retry is pending.
		/// </summary>
		private void FailedLoadBanner()
		{
			m_bannerLoadingOrShowing = false;
			if (m_waitLoadBannerCoroutine != null)
			{
				StopCoroutine(m_waitLoadBannerCoroutine);
			}
			m_waitLoadBannerCoroutine = WaitLoadBanner();
			StartCoroutine(m_waitLoadBannerCoroutine);
		}


		private IEnumerator WaitLoadInterstitial()
		{
			yield return new WaitForSeconds(AD_RELOAD_WAIT_TIME);
			LoadInterstitial();
		}

		/// <summary>
		/// Example: the first failure waits 5 s and sets the delay to 10, the next waits 10 and
		/// sets 20, until BannerAdLoadedEvent sets it back to 5.
		/// </summary>
		private IEnumerator WaitLoadBanner()
		{
			yield return new WaitForSeconds(m_adReloadTime);

			//exponential back off
			m_adReloadTime *= 2;
			LoadBanner();
		}

		IEnumerator WaitRewardAdSkipped()
		{
			yield return new WaitForSeconds(REWARD_FAILED_WAIT);
			// If the close flag is still set after the wait, no reward came, so Skipped is
			// reported. A reward arriving during the wait reports Finished and nulls the callback,
			// and then nothing is reported here.
			if (m_rewardAdClosed && m_userRequestedVideoCallback != null)
			{
				m_userRequestedVideoCallback(VideoResult.Skipped);
				m_userRequestedVideoCallback = null;
				m_rewardAdRewarded = false;
				m_rewardAdClosed = false;
				Core.Analytics.Dispatcher.SendEvent("ad_reward_skipped", "location", m_currentAdRewardLocation);
			}

			m_skippedWaitCoroutine = null;
		}
		
		/// <summary>
		/// Example: with no window and timeToAdd 60000, the end becomes now plus 60000 ms; a second
		/// call while that window is open extends the end by its own amount. LoadBanner then
		/// removes the banner while the window is open.
		/// </summary>
		public void GiveFreeNoAdsTime(long timeToAdd)
		{
			if(m_freeNoAdsEndTime > 0)
			{
				m_freeNoAdsEndTime += timeToAdd;
			}
			else
			{
				m_freeNoAdsEndTime = timeToAdd + m_freeNoAdsEndTime + Core.Utils.Date.GetEpochTimeMills();
			}
			LoadBanner();
		}

		/// <summary>
		/// Sets the end time directly without calling LoadBanner.
		/// </summary>
		public void SetFreeNoAdsTime(long time)
		{
			m_freeNoAdsEndTime = time;
		}

		public long GetFreeNoAdsTime()
		{
			return m_freeNoAdsEndTime;
		}

		/// <summary>
		/// When the window has expired it resets the end to zero and calls LoadBanner to bring
		/// banners back. That nested check returns false immediately because the end is now zero,
		/// so no loop occurs.
		/// </summary>
		public bool DoesUserHaveFreeAdTime()
		{
			if(m_freeNoAdsEndTime <= 0)
			{
				return false;
			}

			if(Core.Utils.Date.GetEpochTimeMills() <= m_freeNoAdsEndTime)
			{
				return true;
			}
			m_freeNoAdsEndTime = 0;
			LoadBanner();

			return false;
		}

		private void InterstitialReadyEvent()
		{
			Core.Events.AdEvents.SendInterstitialAdAvailabilityEvent(true);
		}
		/// <summary>
		/// Releases a waiting caller and schedules another load after AD_RELOAD_WAIT_TIME seconds.
		/// </summary>
		private void InterstitialLoadFailedEvent(string error)
		{
			if (m_interstitialCallback != null)
			{
				m_interstitialCallback();
				m_interstitialCallback = null;
			}
			StartCoroutine(WaitLoadInterstitial());
		}
		private void InterstitialShowSuccessEvent()
		{
			Core.Analytics.Dispatcher.SendEvent("ad_interstitial_displayed", "location", m_currentInterstitialLocation);
		}
		/// <summary>
		/// Releases the caller, starts a new load and restores audio, then logs the provider error
		/// with the location.
		/// </summary>
		private void InterstitialShowFailEvent(string error)
		{
			if (m_interstitialCallback != null)
			{
				m_interstitialCallback();
				m_interstitialCallback = null;
			}
			LoadInterstitial();
			OnAdFinished();
			Core.Analytics.Dispatcher.SendEvent("ad_interstitial_show_failed", new Core.Analytics.Dispatcher.Param("location", m_currentInterstitialLocation),
												new Core.Analytics.Dispatcher.Param("ads_provider_error", error));
		}
		private void InterstitialAdClickedEvent()
		{
			Core.Analytics.Dispatcher.SendEvent("ad_interstitial_clicked", "location", m_currentInterstitialLocation);
			AnalyticUAEvents.TryToSendEventYAdsClickedInXHours();
		}
		private void InterstitialAdOpenedEvent()
		{
			Core.Analytics.Dispatcher.SendEvent("AdWatched");
			OnAdStarted();
		}
		/// <summary>
		/// Restores audio before the caller's callback runs, then loads the next interstitial and
		/// sends the shown events.
		/// </summary>
		private void InterstitialAdClosedEvent(string adUnit)
		{
			OnAdFinished();
			if (m_interstitialCallback != null)
			{
				m_interstitialCallback();
				m_interstitialCallback = null;
			}
			LoadInterstitial();
			Core.Analytics.Dispatcher.SendEvent("ad_interstitial_closed", "location", m_currentInterstitialLocation);
			Core.Events.AdEvents.SendInterstitialAdShownEvent();
			Core.Events.AdEvents.SendAdShownEvent();
		}

		/// <summary>
		/// A loaded banner resets the back-off. If ads or banners were disabled while it loaded, it
		/// is removed at once.
		/// </summary>
		private void BannerAdLoadedEvent()
		{
			m_bannerLoaded = true;

			//reset the back in case there was a failed load event
			m_adReloadTime = AD_RELOAD_WAIT_TIME;

			if (!m_bannerAdsEnabled || !m_adsEnabled)
			{
				m_adsProvider.destroyBanner();
				m_bannerLoaded = false;
			}
		}

		private void BannerAdLoadFailedEvent(string error)
		{
			
			FailedLoadBanner();
		}
		private void BannerAdClickedEvent()
		{
			Core.Analytics.Dispatcher.SendEvent("ad_banner_clicked");
		}

		private void BannerAdScreenPresentedEvent()
		{
			
		}
		/// <summary>
		/// A dismissed banner screen counts as a finished display and triggers the next banner.
		/// </summary>
		private void BannerAdScreenDismissedEvent()
		{
			BannerDisplayedSuccess();
		}
		private void BannerAdLeftApplicationEvent()
		{
			
		}

		private void RewardedVideoAdOpenedEvent()
		{
			OnAdStarted();
		}

		/// <summary>
		/// If the reward came first the result is Finished; otherwise the close is recorded and
		/// WaitRewardAdSkipped decides between a late reward and Skipped.
		/// </summary>
		private void RewardedVideoAdClosedEvent()
		{
			OnAdFinished();
			Core.Analytics.Dispatcher.SendEvent("ad_reward_closed", "location", m_currentAdRewardLocation);

			if (m_userRequestedVideoCallback != null)
			{
				if (m_rewardAdRewarded)
				{
					Core.Analytics.Dispatcher.SendEvent("AdWatched");
					m_userRequestedVideoCallback(VideoResult.Finished);
					m_userRequestedVideoCallback = null;
					m_rewardAdRewarded = false; 
				} 
				else
				{
					m_rewardAdClosed = true;
					m_skippedWaitCoroutine = WaitRewardAdSkipped();
					StartCoroutine(m_skippedWaitCoroutine);
				}
			}
			
			Core.Events.AdEvents.SendRewardAdShownEvent();
			Core.Events.AdEvents.SendAdShownEvent();
		}

		private void RewardedVideoStartEvent()
		{
			
		}
		private void RewardedVideoEndEvent()
		{
			
		}
		/// <summary>
		/// If the close came first the result is Finished at once; otherwise the reward is recorded
		/// for the close handler.
		/// </summary>
		private void RewardedVideoAdRewardedEvent(AdPlacement placement)
		{
			Core.Analytics.Dispatcher.SendEvent("ad_reward_rewarded", "location", m_currentAdRewardLocation);
			
			if (m_userRequestedVideoCallback != null)
			{
				if (m_rewardAdClosed)
				{
					Core.Analytics.Dispatcher.SendEvent("AdWatched");
					m_userRequestedVideoCallback(VideoResult.Finished);
					m_userRequestedVideoCallback = null;
					m_rewardAdClosed = false;
				}
				else
				{
					m_rewardAdRewarded = true;
				}
			}
		}
		/// <summary>
		/// The logged message joins the error code and text with no separator; code 520 gives
		/// FailedNoInternet and any other code gives Failed.
		/// </summary>
		private void RewardedVideoAdShowFailedEvent(int errorCode, string error)
		{
			Core.Analytics.Dispatcher.SendEvent("ad_reward_failed", new Core.Analytics.Dispatcher.Param("location", m_currentAdRewardLocation),
												new Core.Analytics.Dispatcher.Param("message", errorCode + error));

			if (m_userRequestedVideoCallback != null)
			{
				if (errorCode == ERROR_CODE_NO_INTERNET)
				{
					m_userRequestedVideoCallback(VideoResult.FailedNoInternet);
				}
				else
				{
					m_userRequestedVideoCallback(VideoResult.Failed);
				}
				m_userRequestedVideoCallback = null;
			}
			OnAdFinished();
		}

		private void RewardedVideoAvailabilityChangedEvent(bool available)
		{
			Core.Events.AdEvents.SendRewardAdAvailabilityEvent(available);
		}

		private void RewardedVideoClickedEvent(AdPlacement adPlacement)
		{
			AnalyticUAEvents.TryToSendEventYAdsClickedInXHours();
		}
	}
}
