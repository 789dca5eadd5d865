/*
 * Offers the no-ads purchase and hides itself whenever the product manager reports no-ads as
 * already bought, checking on Awake and again each time products are fetched. A press plays a
 * click sound, then either shows a no-connection popup when the device has no network, or logs an
 * analytics event and starts the purchase. On a successful purchase the callback disables ads,
 * hides the button and broadcasts that no-ads was bought.
 */
using Core.Utils;
using UnityEngine;
using Evrario.Market;
using EvrarioObjects;
using Core.Analytics;
using Core.Ads;
using Core.Audio;

public class NoAdsButton : BaseBehaviour
{
    protected override void Awake()
    {
        gameObject.SetActive(!ProductManager.Instance.HasPurchasedNoAds());

        Core.Events.MarketEvents.ProductsFetched += HandleProductsFetched;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removing the handler keeps the static event from calling back into a destroyed button.
        Core.Events.MarketEvents.ProductsFetched -= HandleProductsFetched;
    }

    public void OnNoAdsPressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE);
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
        }
        else
        {
            Dispatcher.SendEvent("no_ads_pressed", "location", "home");
            ProductManager.Instance.BuyNoAds(NoAdsFinished);
        }
    }

    private void NoAdsFinished(Product product, ProductManager.PurchaseResult result)
    {
        if(result == ProductManager.PurchaseResult.SUCCESS)
        {
            AdsManager.Instance.OnPurchasedNoAds();
            gameObject.SetActive(false);
            GameEvents.SendNoAdsBoughtEvent();
        }
    }

    private void HandleProductsFetched()
    {
        gameObject.SetActive(!ProductManager.Instance.HasPurchasedNoAds());
    }
}
