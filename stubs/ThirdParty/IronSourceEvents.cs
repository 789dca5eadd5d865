// Stand-in for the IronSource SDK's IronSourceEvents component: the SDK's static callbacks. The
// agent queues its answers here; the first live IronSourceEvents component raises one of them per
// frame from its Update, so each answer comes on a later frame, as from the SDK.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSourceEvents : MonoBehaviour
{
	public static event Action onInterstitialAdReadyEvent;
	/// <summary>
	/// Nothing in this stub raises this event or onInterstitialAdClickedEvent, so load failures and
	/// clicks never arrive, unlike the SDK.
	/// </summary>
	public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
	public static event Action onInterstitialAdShowSucceededEvent;
	public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
	public static event Action onInterstitialAdClickedEvent;
	public static event Action onInterstitialAdOpenedEvent;
	public static event Action onInterstitialAdClosedEvent;

	public static event Action onBannerAdLoadedEvent;
	public static event Action<IronSourceError> onBannerAdLoadFailedEvent;
	/// <summary>
	/// This stub never raises this event or the three after it, which the SDK raises from its
	/// native callbacks.
	/// </summary>
	public static event Action onBannerAdClickedEvent;
	public static event Action onBannerAdScreenPresentedEvent;
	public static event Action onBannerAdScreenDismissedEvent;
	public static event Action onBannerAdLeftApplicationEvent;

	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	/// <summary>
	/// This stub never raises the started, ended or clicked rewarded video events, which the SDK
	/// does.
	/// </summary>
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdClickedEvent;

	private static Queue<Action> s_pending = new Queue<Action>();
	private static IronSourceEvents s_dispatcher;

	internal static void Enqueue(Action raise)
	{
		s_pending.Enqueue(raise);
	}

	internal static void ClearPending()
	{
		s_pending.Clear();
	}

	private void Update()
	{
		if (s_dispatcher == null)
		{
			s_dispatcher = this;
		}
		if (s_dispatcher != this)
		{
			return;
		}
		if (s_pending.Count > 0)
		{
			Action raise = s_pending.Dequeue();
			raise();
		}
	}

	internal static void RaiseInterstitialAdReady()
	{
		if (onInterstitialAdReadyEvent != null)
			onInterstitialAdReadyEvent();
	}

	internal static void RaiseInterstitialAdShowSucceeded()
	{
		if (onInterstitialAdShowSucceededEvent != null)
			onInterstitialAdShowSucceededEvent();
	}

	internal static void RaiseInterstitialAdShowFailed(IronSourceError error)
	{
		if (onInterstitialAdShowFailedEvent != null)
			onInterstitialAdShowFailedEvent(error);
	}

	internal static void RaiseInterstitialAdOpened()
	{
		if (onInterstitialAdOpenedEvent != null)
			onInterstitialAdOpenedEvent();
	}

	internal static void RaiseInterstitialAdClosed()
	{
		if (onInterstitialAdClosedEvent != null)
			onInterstitialAdClosedEvent();
	}

	internal static void RaiseBannerAdLoaded()
	{
		if (onBannerAdLoadedEvent != null)
			onBannerAdLoadedEvent();
	}

	internal static void RaiseBannerAdLoadFailed(IronSourceError error)
	{
		if (onBannerAdLoadFailedEvent != null)
			onBannerAdLoadFailedEvent(error);
	}

	internal static void RaiseRewardedVideoAdOpened()
	{
		if (onRewardedVideoAdOpenedEvent != null)
			onRewardedVideoAdOpenedEvent();
	}

	internal static void RaiseRewardedVideoAdClosed()
	{
		if (onRewardedVideoAdClosedEvent != null)
			onRewardedVideoAdClosedEvent();
	}

	internal static void RaiseRewardedVideoAvailabilityChanged(bool available)
	{
		if (onRewardedVideoAvailabilityChangedEvent != null)
			onRewardedVideoAvailabilityChangedEvent(available);
	}

	internal static void RaiseRewardedVideoAdRewarded(IronSourcePlacement placement)
	{
		if (onRewardedVideoAdRewardedEvent != null)
			onRewardedVideoAdRewardedEvent(placement);
	}

	internal static void RaiseRewardedVideoAdShowFailed(IronSourceError error)
	{
		if (onRewardedVideoAdShowFailedEvent != null)
			onRewardedVideoAdShowFailedEvent(error);
	}
}
