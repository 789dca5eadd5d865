using Core.Utils;
using UnityEngine;

namespace Core.Market
{
    /// <summary>
    /// Attribution reporting. There is no AppsFlyer SDK in this build, so a purchase is only
    /// logged.
    /// </summary>
    public class AppsFlyerSetup : MonoSingleton<AppsFlyerSetup>
    {
        public void ProductPurchased(decimal price, string currencyCode, string name)
        {
            Debug.Log("AppsFlyer product purchased: " + name + " " + price + " " + currencyCode);
        }
    }
}
