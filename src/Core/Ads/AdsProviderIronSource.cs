/*
 * Connects the IronSource SDK to the provider base. Init attaches the SDK's event component to a
 * GameObject and starts the SDK for rewarded video, interstitial and banner ads. OnEnable
 * subscribes private handlers to the SDK's static callbacks, and each handler converts SDK types
 * such as IronSourceError and IronSourcePlacement into strings or AdPlacement before firing the
 * matching base event. The api methods call IronSource.Agent directly. Only the banner size and
 * position are kept as fields, and loadBanner reads them each time it runs.
 */
using UnityEngine;

namespace Core.Ads
{
	public class AdsProviderIronSource : AdsProviderBase
	{
		/// <summary>
		/// The size is fixed at BANNER; the position starts at TOP and changes only through
		/// SetBannerPosition.
		/// </summary>
		IronSourceBannerSize m_bannerSize = IronSourceBannerSize.BANNER;
		IronSourceBannerPosition m_bannerPosition = IronSourceBannerPosition.TOP;

		public AdsProviderIronSource() : base()
		{
		}

		public override void Init(GameObject parentObject)
		{
			// Each call adds another IronSourceEvents component, so calling Init twice on the same
			// object leaves two components on it.
			parentObject.AddComponent<IronSourceEvents>();
            
			IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY" ,IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL , IronSourceAdUnits.BANNER);
		}

		/// <summary>
		/// The handlers are instance methods, so the SDK's static events keep this provider
		/// reachable until OnDisable removes them.
		/// </summary>
		public override void OnEnable()
		{
			IronSourceEvents.onInterstitialAdReadyEvent += InterstitialReadyEvent;
			IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialLoadFailedEvent;
			IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialShowSuccessEvent;
			IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialShowFailEvent;
			IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
			IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
			IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
            
			IronSourceEvents.onBannerAdLoadedEvent += BannerAdLoadedEvent;
			IronSourceEvents.onBannerAdLoadFailedEvent += BannerAdLoadFailedEvent;
			IronSourceEvents.onBannerAdClickedEvent += BannerAdClickedEvent;
			IronSourceEvents.onBannerAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
			IronSourceEvents.onBannerAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
			IronSourceEvents.onBannerAdLeftApplicationEvent += BannerAdLeftApplicationEvent;
            
			IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
			IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
			IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoStartEvent;
			IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoEndEvent;
			IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
			IronSourceEvents.onRewardedVideoAdClickedEvent += RewardedVideoClickedEvent;		              
		}
		
		/// <summary>
		/// Removes the same twenty-one handlers that OnEnable adds; the rewarded video lines are in
		/// a different order, which does not matter for removal.
		/// </summary>
		public override void OnDisable()
		{
			IronSourceEvents.onInterstitialAdReadyEvent -= InterstitialReadyEvent;
			IronSourceEvents.onInterstitialAdLoadFailedEvent -= InterstitialLoadFailedEvent;
			IronSourceEvents.onInterstitialAdShowSucceededEvent -= InterstitialShowSuccessEvent;
			IronSourceEvents.onInterstitialAdShowFailedEvent -= InterstitialShowFailEvent;
			IronSourceEvents.onInterstitialAdClickedEvent -= InterstitialAdClickedEvent;
			IronSourceEvents.onInterstitialAdOpenedEvent -= InterstitialAdOpenedEvent;
			IronSourceEvents.onInterstitialAdClosedEvent -= InterstitialAdClosedEvent;
            
			IronSourceEvents.onBannerAdLoadedEvent -= BannerAdLoadedEvent;
			IronSourceEvents.onBannerAdLoadFailedEvent -= BannerAdLoadFailedEvent;
			IronSourceEvents.onBannerAdClickedEvent -= BannerAdClickedEvent;
			IronSourceEvents.onBannerAdScreenPresentedEvent -= BannerAdScreenPresentedEvent;
			IronSourceEvents.onBannerAdScreenDismissedEvent -= BannerAdScreenDismissedEvent;
			IronSourceEvents.onBannerAdLeftApplicationEvent -= BannerAdLeftApplicationEvent;
            
			IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
			IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
			IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
			IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoStartEvent;
			IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoEndEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;
			IronSourceEvents.onRewardedVideoAdClickedEvent -= RewardedVideoClickedEvent;
		}

		#region api
		/// <summary>
		/// Skips the load request when an interstitial is already ready.
		/// </summary>
		public override void LoadInterstitial()
		{
			if(!IronSource.Agent.isInterstitialReady())
			{
				IronSource.Agent.loadInterstitial();
			}
		}
		
		public override bool isInterstitialReady()
		{
			return IronSource.Agent.isInterstitialReady();
		}

		/// <summary>
		/// When nothing is ready, this starts a load instead of showing, and the caller is not
		/// told. If the load succeeds, onInterstitialAdReadyEvent fires, and showInterstitial must
		/// be called again to display the ad.
		/// </summary>
		public override void showInterstitial(string location)
		{
			if(!IronSource.Agent.isInterstitialReady()) 
			{
				IronSource.Agent.loadInterstitial();
			}
			else
			{
				IronSource.Agent.showInterstitial(location);
			}
		}

        public override bool isInterstitialPlacementCapped(string location)
        {
			return IronSource.Agent.isInterstitialPlacementCapped(location);
		}

		/// <summary>
		/// A null or empty location skips the placement cap check; otherwise the placement must not
		/// be capped. In both cases the SDK must report a video available. For example, a capped
		/// location gives false even while a video is loaded.
		/// </summary>
		public override bool isRewardedVideoAvailable(string location)
		{
			return (string.IsNullOrEmpty(location) || IronSource.Agent.isRewardedVideoPlacementCapped(location) == false) && IronSource.Agent.isRewardedVideoAvailable();
		}
		
		/// <summary>
		/// This does not check availability or capping itself; that is left to
		/// isRewardedVideoAvailable.
		/// </summary>
		public override void showRewardedVideo(string location)
		{
			IronSource.Agent.showRewardedVideo(location);
		}
		
		public override void onApplicationPause(bool isPaused)
		{
			IronSource.Agent.onApplicationPause(isPaused);
		}

		/// <summary>
		/// Converts by numeric value, so each AdsManager.BannerPosition must have the same integer
		/// as the IronSourceBannerPosition it stands for. The new position is used only at the next
		/// loadBanner.
		/// </summary>
		public override void SetBannerPosition(AdsManager.BannerPosition pos)
		{
			m_bannerPosition = (IronSourceBannerPosition)((int)pos);
		}
		
		public override void SetConsent(bool consented)
		{
			IronSource.Agent.setConsent(consented);
		}
		
		/// <summary>
		/// Uses the size and position the fields hold at the time of the call; a position set
		/// afterwards needs another loadBanner.
		/// </summary>
		public override void loadBanner()
		{
			IronSource.Agent.loadBanner(m_bannerSize, m_bannerPosition);
		}
		
		public override void destroyBanner()
		{
			IronSource.Agent.destroyBanner();
		}
		#endregion api

		#region event handlers

		#region interstitial
		/**
			* Called after an interstitial has been loaded
		*/
		void InterstitialReadyEvent()
		{
			onInterstitialAdReady();
		}

		/**
			* Called after an interstitial has attempted to load but failed.
		*/
		void InterstitialLoadFailedEvent(IronSourceError error)
		{
			onInterstitialAdLoadFailed(error.getDescription());
		}

		/**
			* Called after an interstitial has been displayed on the screen.
		*/
		void InterstitialShowSuccessEvent()
		{
			onInterstitialAdShowSucceeded();
		}

		/**
			* Called after an interstitial has attempted to display but failed.
		*/
		void InterstitialShowFailEvent(IronSourceError error)
		{
			// Joins the code and description into one string; for example, code 5 with No fill
			// gives "5 : No fill".
			onInterstitialAdShowFailed(error.getErrorCode() + " : " + error.getDescription());
		}

		/**
			* Called after an interstitial has been clicked.
		*/
		void InterstitialAdClickedEvent()
		{
			onInterstitialAdClicked();
		}

		/**
			* Called after an interstitial has opened an Activity on the screen.
		*/
		void InterstitialAdOpenedEvent()
		{
			onInterstitialAdOpened();
		}

		/**
			* Called after an interstitial has closed the current Activity of the application.
		*/
		void InterstitialAdClosedEvent()
		{
			// The SDK gives this callback no ad unit, so close listeners always receive an empty
			// string from this provider.
			onInterstitialAdClosed(string.Empty);
		}
		#endregion

		#region banner
		void BannerAdLoadedEvent()
		{
			onBannerAdLoaded();
		}
		void BannerAdLoadFailedEvent(IronSourceError error)
		{
			// Only the description reaches listeners; the error code is dropped here.
			onBannerAdLoadFailed(error.getDescription());
		}
		void BannerAdClickedEvent() 
		{
			onBannerAdClicked();
		}
		void BannerAdScreenPresentedEvent()
		{
			onBannerAdScreenPresented();
		}
		void BannerAdScreenDismissedEvent()
		{
			onBannerAdScreenDismissed();
		}
		void BannerAdLeftApplicationEvent()
		{
			onBannerAdLeftApplication();
		}
		#endregion banner
		
		#region rewarded video
		void RewardedVideoAdOpenedEvent()
		{
			onRewardedVideoAdOpened();
		}

		void RewardedVideoAdClosedEvent()
		{
			onRewardedVideoAdClosed();
		}

		void RewardedVideoStartEvent()
		{
			onRewardedVideoAdStarted();
		}

		void RewardedVideoEndEvent()
		{
			onRewardedVideoAdEnded();
		}

		void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
		{
			AdPlacement adPlacement = new AdPlacement(placement.getPlacementName(), placement.getRewardName(), placement.getRewardAmount());
			onRewardedVideoAdRewarded(adPlacement);
		}

		void RewardedVideoAdShowFailedEvent(IronSourceError error)
		{
			// The code and description are passed separately, matching the two-argument base
			// event.
			onRewardedVideoAdShowFailed(error.getErrorCode(), error.getDescription());
		}

		void RewardedVideoAvailabilityChangedEvent(bool available)
		{
			onRewardedVideoAvailabilityChanged(available);
		}

		void RewardedVideoClickedEvent(IronSourcePlacement placement)
		{
			// Builds the same AdPlacement as the reward handler, so click listeners also see the
			// placement name and reward details.
			AdPlacement adPlacement = new AdPlacement(placement.getPlacementName(), placement.getRewardName(), placement.getRewardAmount());
			onRewardedVideoAdClicked(adPlacement);
		}
		#endregion rewarded video
		#endregion event handlers
	}
}
