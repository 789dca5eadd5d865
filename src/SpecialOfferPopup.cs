/*
 * Shows a special product offer and handles the player's choice. Initialise stores per-offer
 * display history in save data and sends an analytics event. It also fills the texts, prices and
 * image. OnCTAPressed checks reachability and then either opens the no-connection popup or starts
 * a purchase. ProductPurchased reports result 1 and closes on success, and it sends the purchase
 * event for every result. Initialise must run before the button is pressed, because it stores the
 * offer the purchase uses.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using EvrarioObjects;
using Core.Utils;
using Core.Audio;
using Core.Analytics;
using Core;
using Evrario.Market;
using UnityEngine.UI;

public class SpecialOfferPopup : PopupBase
{
    public const string PREFAB_NAME = "Prefabs/Popups/SpecialOfferPopup";

    [SerializeField]
    private Text m_titleText;

    [SerializeField]
    private Text m_subtitleText;

    [SerializeField]
    private Text m_bodyText;

    [SerializeField]
    private Text m_offerText;

    [SerializeField]
    private Text m_offerDescriptorText;

    [SerializeField]
    private Text m_cbaButtonText;

    [SerializeField]
    private RawImage m_mainImage;

    private ProductSpecialOffer m_specialOffer;

    public void Initialise(ProductSpecialOffer specialOffer, Texture2D texture)
    {
        // Saves the global time of the latest offer in epoch milliseconds, separate from the
        // per-offer records below.
        SaveDataManager.SetLong("last_offer_time", Date.GetEpochTimeMills());

        //offer repeat cooldown + how often to show (run recency + boots)
        int timesShown = SaveDataManager.GetInt("repeat_shown_count", specialOffer.objectID);
        // The prefix increment stores the new count, so a stored 2 becomes 3.
        SaveDataManager.SetInt("repeat_shown_count", specialOffer.objectID, ++timesShown);
        // The time, boot count and session count saved here, keyed by objectID, are snapshots
        // taken at the moment the offer is shown.
        SaveDataManager.SetLong("repeat_cooldown_last_shown_time", specialOffer.objectID, Date.GetEpochTimeMills());
        SaveDataManager.SetInt("repeat_cooldown_boots_at_last_shown", specialOffer.objectID, MonoSingleton<UseStatsManager>.Instance.GetNumberOfBoots());
        SaveDataManager.SetInt("repeat_cooldown_sessions_at_last_shown", specialOffer.objectID, MonoSingleton<UseStatsManager>.Instance.GetNumberOfSessions());

        Dispatcher.SendEvent("special_offer_popup", "product_id", specialOffer.productCode);

        m_specialOffer = specialOffer;

        m_titleText.text = specialOffer.title;
        m_subtitleText.text = specialOffer.subtitle;
        m_bodyText.text = specialOffer.body;

        // With no previous product code, the previous-price texts are hidden entirely.
        if (String.IsNullOrEmpty(specialOffer.oldProductCode))
        {
            m_offerText.gameObject.SetActive(false);
            m_offerDescriptorText.gameObject.SetActive(false);
        }
        else
        {
            var previousProduct = MonoSingleton<ProductManager>.Instance.GetProductFromProductCode(specialOffer.oldProductCode);
            // If the previous product can't be found, the texts keep whatever the prefab holds.
            if (previousProduct != null)
            {
                m_offerText.text = previousProduct.localizedPrice;
                m_offerDescriptorText.text = specialOffer.previousPricingDescriptor;
            }
        }

        var product = MonoSingleton<ProductManager>.Instance.GetProductFromProductCode(specialOffer.productCode);
        if (product != null)
        {
            // The button text joins the descriptor and the localized price with a space, for
            // example "Now" and "$1.99" become "Now $1.99".
            m_cbaButtonText.text = specialOffer.currentPricingDescriptor + " " + product.localizedPrice;
        }

        // A null texture leaves the prefab's image in place.
        if (texture != null)
        {
            m_mainImage.texture = texture;
        }
    }

    public void OnCTAPressed()
    {
        MonoSingleton<AudioManager>.Instance.PlayOneShot("AUDIO_SFX_CONFIRM");

        //check for network reachability first
        bool isConnectionAvailable = Application.internetReachability != NetworkReachability.NotReachable;
        // Reachability only shows whether a network route exists, not that the store can be
        // reached.
        if (!isConnectionAvailable)
        {
            // The offer popup stays open and the no-connection popup opens over it.
            ShowPopup<PopupNoConnection>(PopupNoConnection.PREFAB_NAME);
            return;
        }

        // The store result comes back later through ProductPurchased.
        MonoSingleton<ProductManager>.Instance.BuyProduct(m_specialOffer.productCode, ProductPurchased);
    }

    public void OnClosePressed()
    {
        MonoSingleton<AudioManager>.Instance.PlayOneShot("AUDIO_SFX_NOT_NOW");
        Close();
    }

    private void ProductPurchased(Product product, ProductManager.PurchaseResult result)
    {
        if (result == ProductManager.PurchaseResult.SUCCESS)
        {
            // A successful purchase calls the callback with 1, so a callback must have been set.
            m_callback(1);
            Close();
        }

        // Sent for failed and cancelled results as well as successes.
        SpecialOfferEvents.SendSpecialOfferPurchased(product, result);
    }
} // class SpecialOfferPopup
