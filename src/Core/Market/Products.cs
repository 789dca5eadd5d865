namespace Core.Market
{
    /// <summary>
    /// The client ids of the products the game itself looks for in the catalogue.
    /// </summary>
    public class Products
    {
        // The clientID of the no-ads product in the server's catalogue.
        public const string NO_ADS = "no_ads";

        public string GetNoAdsProduct()
        {
            return NO_ADS;
        }
    }
}
