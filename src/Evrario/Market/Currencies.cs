/*
 * Holds the string identifier used for the coin currency.
 */
namespace Evrario.Market
{
  public class Currencies
  {
    public const string CURRENCY_COINS = "coin";
  }
}
