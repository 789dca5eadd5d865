/*
 * Defines a default ad provider whose calls do nothing and whose status queries report every ad as
 * ready and no placement as capped. It also holds the static events through which a concrete
 * provider reports ad results to the game. A subclass overrides the virtual calls to drive a real
 * ad network and calls the public on... raise methods from its own callbacks. Each raise method
 * fires the matching static event only when a listener is registered. Because the events are
 * static, every provider instance raises into the same listeners, and each event holds at most one
 * listener at a time.
 */
using System;
using UnityEngine;

namespace Core.Ads
{
	/// <summary>
	/// Usable directly as a provider that shows nothing: isInterstitialReady and
	/// isRewardedVideoAvailable answer true for every location, so callers that check readiness go
	/// on to show calls that have no effect.
	/// </summary>
	public class AdsProviderBase
	{
		public AdsProviderBase()
		{
		}
		
		/// <summary>
		/// Subclasses take the GameObject here to attach whatever components their network needs;
		/// the base ignores it.
		/// </summary>
		public virtual void Init(GameObject parentObject)
		{
			
		}
		
		/// <summary>
		/// OnEnable and OnDisable are the hooks where a subclass subscribes to and unsubscribes
		/// from its network's callbacks; in the base both do nothing.
		/// </summary>
		public virtual void OnEnable()
		{
		}
		
		public virtual void OnDisable()
		{
		}
		
		#region interstitial api
		
		public virtual void LoadInterstitial()
		{

		}

		/// <summary>
		/// The default answer is always ready, so a readiness check never holds back a call to
		/// showInterstitial on the base.
		/// </summary>
		public virtual bool isInterstitialReady()
		{
			return true;
		}

		public virtual void showInterstitial(string location)
		{

		}

		/// <summary>
		/// Never capped by default; together with isInterstitialReady, this means the base never
		/// refuses a placement.
		/// </summary>
		public virtual bool isInterstitialPlacementCapped(string location)
		{
			return false;
		}

		#endregion interstitial api

		#region rewarded video api

		/// <summary>
		/// Returns true for any location, including null or empty, because the base does not look
		/// at the argument.
		/// </summary>
		public virtual bool isRewardedVideoAvailable(string location)
		{
			return true;
		}

		public virtual void showRewardedVideo(string location)
		{

		}

		/// <summary>
		/// Lets the game pass pause and resume to the ad network; the base has nothing to pause.
		/// </summary>
		public virtual void onApplicationPause(bool isPaused)
		{
		}

		#endregion rewarded video api
		
		#region banner api
		public virtual void loadBanner()
		{
			
		}

		public virtual void SetBannerPosition(AdsManager.BannerPosition pos)
		{
			
		}
		
		public virtual void destroyBanner()
		{
			
		}
		
		#endregion banner api
		/// <summary>
		/// Passes the user's consent choice on to the network; the base keeps no record of it, so
		/// without an override the choice is lost.
		/// </summary>
		public virtual void SetConsent(bool consented)
		{		
		}

		#region Interstitial

		/// <summary>
		/// Static backing field shared by all instances; it is protected so subclasses can see it,
		/// while the public event below guards every change to it.
		/// </summary>
		protected static event Action _onInterstitialAdReadyEvent;

		/// <summary>
		/// The custom accessors make this a single-listener event. Add takes effect only while no
		/// handler is registered, so a second subscriber is dropped without notice. Remove succeeds
		/// only when given exactly the registered handler. Every other event in this class follows
		/// the same pattern.
		/// </summary>
		public static event Action onInterstitialAdReadyEvent
		{
			add
			{
				if (_onInterstitialAdReadyEvent == null)
				{
					_onInterstitialAdReadyEvent += value;
				}
			}
			// A handler that is not the current listener leaves the event unchanged; removing the
			// registered one sets the field back to null and frees the slot for the next add.
			remove { if (_onInterstitialAdReadyEvent == value) _onInterstitialAdReadyEvent -= value; }
		}

		/// <summary>
		/// Raise methods are instance members but fire the static event, so any provider instance
		/// can report; with no listener registered the call does nothing.
		/// </summary>
		public void onInterstitialAdReady()
		{
			if (_onInterstitialAdReadyEvent != null)
				_onInterstitialAdReadyEvent();
		}

		/// <summary>
		/// Listeners receive only a string here; how that string is built is up to the subclass
		/// that raises it.
		/// </summary>
		protected static event Action<string> _onInterstitialAdLoadFailedEvent;

		public static event Action<string> onInterstitialAdLoadFailedEvent
		{
			add
			{
				if (_onInterstitialAdLoadFailedEvent == null)
				{
					_onInterstitialAdLoadFailedEvent += value;
				}
			}
			remove { if (_onInterstitialAdLoadFailedEvent == value) _onInterstitialAdLoadFailedEvent -= value; }
		}

		public void onInterstitialAdLoadFailed(string error)
		{
			if (_onInterstitialAdLoadFailedEvent != null)
				_onInterstitialAdLoadFailedEvent(error);
		}

		protected static event Action _onInterstitialAdShowSucceededEvent;

		public static event Action onInterstitialAdShowSucceededEvent
		{
			add
			{
				if (_onInterstitialAdShowSucceededEvent == null)
				{
					_onInterstitialAdShowSucceededEvent += value;
				}
			}
			remove { if (_onInterstitialAdShowSucceededEvent == value) _onInterstitialAdShowSucceededEvent -= value; }
		}

		public void onInterstitialAdShowSucceeded()
		{
			if (_onInterstitialAdShowSucceededEvent != null)
				_onInterstitialAdShowSucceededEvent();
		}

		protected static event Action<string> _onInterstitialAdShowFailedEvent;

		public static event Action<string> onInterstitialAdShowFailedEvent
		{
			add
			{
				if (_onInterstitialAdShowFailedEvent == null)
				{
					_onInterstitialAdShowFailedEvent += value;
				}
			}
			remove { if (_onInterstitialAdShowFailedEvent == value) _onInterstitialAdShowFailedEvent -= value; }
		}

		public void onInterstitialAdShowFailed(string error)
		{
			if (_onInterstitialAdShowFailedEvent != null)
				_onInterstitialAdShowFailedEvent(error);
		}

		protected static event Action _onInterstitialAdClickedEvent;

		public static event Action onInterstitialAdClickedEvent
		{
			add
			{
				if (_onInterstitialAdClickedEvent == null)
				{
					_onInterstitialAdClickedEvent += value;
				}
			}
			remove { if (_onInterstitialAdClickedEvent == value) _onInterstitialAdClickedEvent -= value; }
		}

		public void onInterstitialAdClicked()
		{
			if (_onInterstitialAdClickedEvent != null)
				_onInterstitialAdClickedEvent();
		}

		protected static event Action _onInterstitialAdOpenedEvent;

		public static event Action onInterstitialAdOpenedEvent
		{
			add
			{
				if (_onInterstitialAdOpenedEvent == null)
				{
					_onInterstitialAdOpenedEvent += value;
				}
			}
			remove { if (_onInterstitialAdOpenedEvent == value) _onInterstitialAdOpenedEvent -= value; }
		}

		public void onInterstitialAdOpened()
		{
			if (_onInterstitialAdOpenedEvent != null)
				_onInterstitialAdOpenedEvent();
		}
        
		protected static event Action<string> _onInterstitialAdClosedEvent;

		public static event Action<string> onInterstitialAdClosedEvent
		{
			add
			{
				if (_onInterstitialAdClosedEvent == null)
				{
					_onInterstitialAdClosedEvent += value;
				}
			}
			remove { if (_onInterstitialAdClosedEvent == value) _onInterstitialAdClosedEvent -= value; }
		}

		public void onInterstitialAdClosed(string adUnit)
		{
			if (_onInterstitialAdClosedEvent != null)
				_onInterstitialAdClosedEvent(adUnit);
		}

		#endregion Interstitial

		#region banner api
		/// <summary>
		/// Banner events keep the same single-listener rule, so only one component receives each
		/// banner result.
		/// </summary>
		protected static event Action _onBannerAdLoadedEvent;

		public static event Action onBannerAdLoadedEvent
		{
			add
			{
				if (_onBannerAdLoadedEvent == null)
				{
					_onBannerAdLoadedEvent += value;
				}
			}
			remove { if (_onBannerAdLoadedEvent == value) _onBannerAdLoadedEvent -= value; }
		}

		public void onBannerAdLoaded()
		{
			if (_onBannerAdLoadedEvent != null)
				_onBannerAdLoadedEvent();
		}

		protected static event Action<string> _onBannerAdLoadFailedEvent;

		public static event Action<string> onBannerAdLoadFailedEvent
		{
			add
			{
				if (_onBannerAdLoadFailedEvent == null)
				{
					_onBannerAdLoadFailedEvent += value;
				}
			}
			remove { if (_onBannerAdLoadFailedEvent == value) _onBannerAdLoadFailedEvent -= value; }
		}

		public void onBannerAdLoadFailed(string error)
		{
			if (_onBannerAdLoadFailedEvent != null)
				_onBannerAdLoadFailedEvent(error);
		}

		protected static event Action _onBannerAdClickedEvent;

		public static event Action onBannerAdClickedEvent
		{
			add
			{
				if (_onBannerAdClickedEvent == null)
				{
					_onBannerAdClickedEvent += value;
				}
			}
			remove { if (_onBannerAdClickedEvent == value) _onBannerAdClickedEvent -= value; }
		}

		public void onBannerAdClicked()
		{
			if (_onBannerAdClickedEvent != null)
				_onBannerAdClickedEvent();
		}

		protected static event Action _onBannerAdScreenPresentedEvent;

		public static event Action onBannerAdScreenPresentedEvent
		{
			add
			{
				if (_onBannerAdScreenPresentedEvent == null)
				{
					_onBannerAdScreenPresentedEvent += value;
				}
			}
			remove { if (_onBannerAdScreenPresentedEvent == value) _onBannerAdScreenPresentedEvent -= value; }
		}

		public void onBannerAdScreenPresented()
		{
			if (_onBannerAdScreenPresentedEvent != null)
				_onBannerAdScreenPresentedEvent();
		}
		
		protected static event Action _onBannerAdScreenDismissedEvent;

		public static event Action onBannerAdScreenDismissedEvent
		{
			add
			{
				if (_onBannerAdScreenDismissedEvent == null)
				{
					_onBannerAdScreenDismissedEvent += value;
				}
			}
			remove { if (_onBannerAdScreenDismissedEvent == value) _onBannerAdScreenDismissedEvent -= value; }
		}

		public void onBannerAdScreenDismissed()
		{
			if (_onBannerAdScreenDismissedEvent != null)
				_onBannerAdScreenDismissedEvent();
		}
		
		protected static event Action _onBannerAdLeftApplicationEvent;

		public static event Action onBannerAdLeftApplicationEvent
		{
			add
			{
				if (_onBannerAdLeftApplicationEvent == null)
				{
					_onBannerAdLeftApplicationEvent += value;
				}
			}
			remove { if (_onBannerAdLeftApplicationEvent == value) _onBannerAdLeftApplicationEvent -= value; }
		}

		public void onBannerAdLeftApplication()
		{
			if (_onBannerAdLeftApplicationEvent != null)
				_onBannerAdLeftApplicationEvent();
		}
		#endregion banner api

		#region rewarded video api
		protected static event Action _onRewardedVideoAdOpenedEvent;

		public static event Action onRewardedVideoAdOpenedEvent
		{
			add
			{
				if (_onRewardedVideoAdOpenedEvent == null)
				{
					_onRewardedVideoAdOpenedEvent += value;
				}
			}
			remove { if (_onRewardedVideoAdOpenedEvent == value) _onRewardedVideoAdOpenedEvent -= value; }
		}

		public void onRewardedVideoAdOpened()
		{
			if (_onRewardedVideoAdOpenedEvent != null)
				_onRewardedVideoAdOpenedEvent();
		}

		/// <summary>
		/// The reward listener receives an AdPlacement built by the subclass, so the placement
		/// name, reward name and amount reach the game without any network types.
		/// </summary>
		protected static event Action<AdPlacement> _onRewardedVideoAdRewardedEvent;

		public static event Action<AdPlacement> onRewardedVideoAdRewardedEvent
		{
			add
			{
				if (_onRewardedVideoAdRewardedEvent == null)
				{
					_onRewardedVideoAdRewardedEvent += value;
				}
			}
			remove { if (_onRewardedVideoAdRewardedEvent == value) _onRewardedVideoAdRewardedEvent -= value; }
		}

		public void onRewardedVideoAdRewarded(AdPlacement adPlacement)
		{
			if (_onRewardedVideoAdRewardedEvent != null)
				_onRewardedVideoAdRewardedEvent(adPlacement);
		}

		/// <summary>
		/// Reports a change in whether a rewarded video can be shown; listeners receive the new
		/// state as true or false.
		/// </summary>
		protected static event Action<bool> _onRewardedVideoAvailabilityChangedEvent;

		public static event Action<bool> onRewardedVideoAvailabilityChangedEvent
		{
			add
			{
				if (_onRewardedVideoAvailabilityChangedEvent == null)
				{
					_onRewardedVideoAvailabilityChangedEvent += value;
				}
			}
			remove { if (_onRewardedVideoAvailabilityChangedEvent == value) _onRewardedVideoAvailabilityChangedEvent -= value; }
		}

		public void onRewardedVideoAvailabilityChanged(bool available)
		{
			if (_onRewardedVideoAvailabilityChangedEvent != null)
				_onRewardedVideoAvailabilityChangedEvent(available);
		}

		protected static event Action _onRewardedVideoAdClosedEvent;

		public static event Action onRewardedVideoAdClosedEvent
		{
			add
			{
				if (_onRewardedVideoAdClosedEvent == null)
				{
					_onRewardedVideoAdClosedEvent += value;
				}
			}
			remove { if (_onRewardedVideoAdClosedEvent == value) _onRewardedVideoAdClosedEvent -= value; }
		}

		public void onRewardedVideoAdClosed()
		{
			if (_onRewardedVideoAdClosedEvent != null)
				_onRewardedVideoAdClosedEvent();
		}

		protected static event Action _onRewardedVideoAdStartedEvent;

		public static event Action onRewardedVideoAdStartedEvent
		{
			add
			{
				if (_onRewardedVideoAdStartedEvent == null)
				{
					_onRewardedVideoAdStartedEvent += value;
				}
			}
			remove { if (_onRewardedVideoAdStartedEvent == value) _onRewardedVideoAdStartedEvent -= value; }
		}

		public void onRewardedVideoAdStarted()
		{
			if (_onRewardedVideoAdStartedEvent != null)
				_onRewardedVideoAdStartedEvent();
		}

		protected static event Action _onRewardedVideoAdEndedEvent;

		public static event Action onRewardedVideoAdEndedEvent
		{
			add
			{
				if (_onRewardedVideoAdEndedEvent == null)
				{
					_onRewardedVideoAdEndedEvent += value;
				}
			}
			remove { if (_onRewardedVideoAdEndedEvent == value) _onRewardedVideoAdEndedEvent -= value; }
		}

		public void onRewardedVideoAdEnded()
		{
			if (_onRewardedVideoAdEndedEvent != null)
				_onRewardedVideoAdEndedEvent();
		}

		/// <summary>
		/// Unlike the interstitial show-failure event, this one keeps the numeric error code apart
		/// from the message, so listeners can branch on the code.
		/// </summary>
		protected static event Action<int, string> _onRewardedVideoAdShowFailedEvent;

		public static event Action<int, string> onRewardedVideoAdShowFailedEvent
		{
			add
			{
				if (_onRewardedVideoAdShowFailedEvent == null)
				{
					_onRewardedVideoAdShowFailedEvent += value;
				}
			}
			remove { if (_onRewardedVideoAdShowFailedEvent == value) _onRewardedVideoAdShowFailedEvent -= value; }
		}

		public void onRewardedVideoAdShowFailed(int errorCode, string error)
		{
			if (_onRewardedVideoAdShowFailedEvent != null)
				_onRewardedVideoAdShowFailedEvent(errorCode, error);
		}

		/// <summary>
		/// Clicks report the placement using the same AdPlacement shape as rewards.
		/// </summary>
		protected static event Action<AdPlacement> _onRewardedVideoAdClickedEvent;

		public static event Action<AdPlacement> onRewardedVideoAdClickedEvent
		{
			add
			{
				if (_onRewardedVideoAdClickedEvent == null)
				{
					_onRewardedVideoAdClickedEvent += value;
				}
			}
			remove { if (_onRewardedVideoAdClickedEvent == value) _onRewardedVideoAdClickedEvent -= value; }
		}

		/// <summary>
		/// Like every raise method, this calls the listener synchronously on the caller's thread,
		/// so work done in the listener delays the subclass callback that raised it.
		/// </summary>
		public void onRewardedVideoAdClicked(AdPlacement adPlacement)
		{
			if (_onRewardedVideoAdClickedEvent != null)
				_onRewardedVideoAdClickedEvent(adPlacement);
		}
		#endregion rewarded video api
	}
}
