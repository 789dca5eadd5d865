// Stand-in for the IronSource ads SDK (IronSource, its agent, ad units, banner size and position,
// IronSourceError, IronSourcePlacement). No ads are fetched or shown: the agent keeps its own state
// and answers through IronSourceEvents on the next frames. The public members in PascalCase on the
// agent are test hooks, not SDK members.
using System;
using System.Collections.Generic;

public class IronSource
{
	private static IronSourceAgent s_agent = new IronSourceAgent();

	public static IronSourceAgent Agent
	{
		get
		{
			return s_agent;
		}
	}

	/// <summary>
	/// Test hook: a fresh agent and no pending events. Call it before the game starts.
	/// </summary>
	public static void ResetForTests()
	{
		s_agent = new IronSourceAgent();
		IronSourceEvents.ClearPending();
	}
}

/// <summary>
/// The order of the events of a rewarded show after "opened" (test hook).
/// </summary>
public enum IronSourceRewardedOrder
{
	RewardedThenClosed,
	ClosedThenRewarded,
	ClosedWithoutReward
}

public class IronSourceAgent
{
	private const string DEFAULT_PLACEMENT = "DefaultRewardedVideo";
	private const string REWARD_NAME = "Virtual Item";
	private const int REWARD_AMOUNT = 1;
	private const int ERROR_NO_ADS_TO_SHOW = 509;
	private const int ERROR_BANNER_NO_FILL = 606;

	private bool m_initialised = false;
	private bool m_interstitialReady = false;
	private bool m_bannerShown = false;

	private bool m_failNextShow = false;
	private int m_failNextShowCode;
	private string m_failNextShowDescription;

	// Test hooks.
	public HashSet<string> CappedInterstitialPlacements = new HashSet<string>();
	public IronSourceRewardedOrder RewardedOrder = IronSourceRewardedOrder.RewardedThenClosed;
	public int BannerLoadsToFail = 0;

	public bool IsBannerShown { get { return m_bannerShown; } }

	/// <summary>
	/// Test hook: the next showRewardedVideo or showInterstitial fails with this error.
	/// </summary>
	public void FailNextShow(int errorCode, string description)
	{
		m_failNextShow = true;
		m_failNextShowCode = errorCode;
		m_failNextShowDescription = description;
	}

	// SDK api

	public void init(string appKey, params string[] adUnits)
	{
		if (!m_initialised)
		{
			m_initialised = true;
			IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseRewardedVideoAvailabilityChanged(true); });
		}
	}

	/// <summary>
	/// The pause state is ignored in this stub, whereas the real SDK passes it on to its ad
	/// networks.
	/// </summary>
	public void onApplicationPause(bool isPaused)
	{
	}

	/// <summary>
	/// Consent is dropped in this stub, whereas the real SDK keeps it and forwards it to the
	/// mediated networks.
	/// </summary>
	public void setConsent(bool consent)
	{
	}

	/// <summary>
	/// Availability here follows initialisation alone, whereas the real SDK reports whether a video
	/// has actually been loaded.
	/// </summary>
	public bool isRewardedVideoAvailable()
	{
		return m_initialised;
	}

	/// <summary>
	/// No rewarded placement is ever capped in this stub, unlike the real SDK, which answers from
	/// the capping set for the placement.
	/// </summary>
	public bool isRewardedVideoPlacementCapped(string placementName)
	{
		return false;
	}

	public void showRewardedVideo(string placementName)
	{
		IronSourceError error = TakeShowError();
		if (error == null && (!isRewardedVideoAvailable() || isRewardedVideoPlacementCapped(placementName)))
		{
			error = new IronSourceError(ERROR_NO_ADS_TO_SHOW, "No ads to show");
		}
		if (error != null)
		{
			IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseRewardedVideoAdShowFailed(error); });
			return;
		}

		IronSourcePlacement placement = new IronSourcePlacement(string.IsNullOrEmpty(placementName) ? DEFAULT_PLACEMENT : placementName, REWARD_NAME, REWARD_AMOUNT);

		IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseRewardedVideoAdOpened(); });
		switch (RewardedOrder)
		{
			case IronSourceRewardedOrder.ClosedThenRewarded:
				IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseRewardedVideoAdClosed(); });
				IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseRewardedVideoAdRewarded(placement); });
				break;
			case IronSourceRewardedOrder.ClosedWithoutReward:
				IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseRewardedVideoAdClosed(); });
				break;
			default:
				IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseRewardedVideoAdRewarded(placement); });
				IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseRewardedVideoAdClosed(); });
				break;
		}
	}

	public void loadInterstitial()
	{
		if (!m_initialised)
		{
			return;
		}
		IronSourceEvents.Enqueue(delegate
		{
			m_interstitialReady = true;
			IronSourceEvents.RaiseInterstitialAdReady();
		});
	}

	public bool isInterstitialReady()
	{
		return m_interstitialReady;
	}

	public bool isInterstitialPlacementCapped(string placementName)
	{
		return placementName != null && CappedInterstitialPlacements.Contains(placementName);
	}

	public void showInterstitial(string placementName)
	{
		IronSourceError error = TakeShowError();
		if (error == null && !m_interstitialReady)
		{
			error = new IronSourceError(ERROR_NO_ADS_TO_SHOW, "No ads to show");
		}
		m_interstitialReady = false;
		if (error != null)
		{
			IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseInterstitialAdShowFailed(error); });
			return;
		}

		IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseInterstitialAdOpened(); });
		IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseInterstitialAdShowSucceeded(); });
		IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseInterstitialAdClosed(); });
	}

	public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
	{
		if (!m_initialised)
		{
			return;
		}
		if (BannerLoadsToFail > 0)
		{
			BannerLoadsToFail--;
			IronSourceError error = new IronSourceError(ERROR_BANNER_NO_FILL, "No fill");
			IronSourceEvents.Enqueue(delegate { IronSourceEvents.RaiseBannerAdLoadFailed(error); });
			return;
		}
		IronSourceEvents.Enqueue(delegate
		{
			m_bannerShown = true;
			IronSourceEvents.RaiseBannerAdLoaded();
		});
	}

	public void destroyBanner()
	{
		m_bannerShown = false;
	}

	private IronSourceError TakeShowError()
	{
		if (!m_failNextShow)
		{
			return null;
		}
		m_failNextShow = false;
		return new IronSourceError(m_failNextShowCode, m_failNextShowDescription);
	}
}

public class IronSourceAdUnits
{
	public const string REWARDED_VIDEO = "rewardedvideo";
	public const string INTERSTITIAL = "interstitial";
	public const string BANNER = "banner";
}

public class IronSourceBannerSize
{
	public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize();
}

public enum IronSourceBannerPosition
{
	TOP = 1,
	BOTTOM = 2
}

public class IronSourceError
{
	private int m_code;
	private string m_description;

	public IronSourceError(int errorCode, string errorDescription)
	{
		m_code = errorCode;
		m_description = errorDescription;
	}

	public int getErrorCode()
	{
		return m_code;
	}

	public string getDescription()
	{
		return m_description;
	}
}

public class IronSourcePlacement
{
	private string m_placementName;
	private string m_rewardName;
	private int m_rewardAmount;

	public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
	{
		m_placementName = placementName;
		m_rewardName = rewardName;
		m_rewardAmount = rewardAmount;
	}

	public string getPlacementName()
	{
		return m_placementName;
	}

	public string getRewardName()
	{
		return m_rewardName;
	}

	public int getRewardAmount()
	{
		return m_rewardAmount;
	}
}
