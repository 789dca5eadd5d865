/*
 * Tests of the store cover coin products paid from the bank, the no-ads product paid through
 * UnityPurchasing and the server, the special offer popup, and purchases made offline or before a
 * player exists. ShopReady waits for the state every test builds on: a priced no-ads product, 100
 * coin and one char_default. Bank and inventory changes apply locally at once and are tracked as
 * mutations in MutationHistoryManager. A mutation count back at zero is taken as the server having
 * confirmed them. Purchases counts app-store purchase requests recorded by the test server.
 */
using System.Collections.Generic;
using Core.Ads;
using Evrario;
using Evrario.Market;
using KangaServer;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Result = Evrario.Market.ProductManager.PurchaseResult;

namespace Game.Tests
{
    public class StoreTests
    {
        // Store products listed, a new player's bank and inventory fetched.
        private static bool ShopReady(World world)
        {
            return world.RunUntil(() =>
            {
                EvrarioObjects.Product noAds = ProductManager.Instance.GetNoAdsProduct();
                EvrarioObjects.InventoryItem item = InventoryItemManager.Instance.GetInventoryItem("char_default");
                // A new player starts with 100 coin and one char_default; checking both also makes
                // sure the bank and inventory answers arrived.
                return noAds != null && !string.IsNullOrEmpty(noAds.localizedPrice) && item != null && BankManager.Instance.GetCurrencyBalance("coin") == 100
                    && InventoryItemManager.Instance.GetPlayerInventoryQuantityOfInventoryItem(item) == 1;
            });
        }

        private static bool Owns(string productCode)
        {
            return InventoryItemManager.Instance.HasPurchasedProduct(ProductManager.Instance.GetProduct(productCode));
        }

        private static int Purchases(World world)
        {
            return world.Server.GetRequests().FindAll(r => r.path == "/economy/app-store-purchase").Count;
        }

        [Fact]
        public void CoinProductIsBoughtOnlyWhenTheBankCanAffordIt()
        {
            using (World world = new World())
            {
                Assert.True(ShopReady(world.Start()));
                List<Result> results = new List<Result>();
                // The coin purchase completes before any frame runs: 100 drops to 50 and the item
                // is owned right away.
                ProductManager.Instance.BuyProduct("item_fox", (p, r) => results.Add(r));
                Assert.Equal(50, BankManager.Instance.GetCurrencyBalance("coin"));
                Assert.True(Owns("item_fox"));
                // A zero coin mutation means the server took the change, after which its record
                // shows 50 coin and one char_fox.
                Assert.True(world.RunUntil(() => MutationHistoryManager.Instance.GetBankMutation("coin") == 0));
                GameServer.PlayerRecord player = world.Server.GetPlayer(PlayerServer.GetStoredPlayerId());
                Assert.Equal(50, player.bank["coin"]);
                Assert.Equal(1, player.inventory["char_fox"]);

                ProductManager.Instance.BuyProduct("item_robot", (p, r) => results.Add(r));
                // With 50 coin left, item_robot is refused with CANNOT_AFFORD and the balance
                // stays unchanged.
                Assert.Equal(new[] { Result.SUCCESS, Result.CANNOT_AFFORD }, results);
                Assert.Equal(50, BankManager.Instance.GetCurrencyBalance("coin"));
                Assert.False(Owns("item_robot"));

                // one purchase with two side effects is counted once
                EvrarioObjects.Product fox = ProductManager.Instance.GetProduct("item_fox");
                // Builds a product with fox's costs and fox's single side effect listed twice.
                EvrarioObjects.Product pack = new EvrarioObjects.Product { code = "pack", costs = fox.costs, sideEffects = new[] { fox.sideEffects[0], fox.sideEffects[0] } };
                InventoryItemManager.Instance.PurchaseInventoryItemsFromProduct(pack);
                // The spend log line must appear once for the product, not once per side effect.
                Assert.Single(world.Log.ToString().Split('\n'), line => line.Contains("evrario_purchase_spend product_code=pack"));
            }
        }

        [Fact]
        public void NoAdsButtonUnpaidKeepsAdsAndOfflineShowsNoConnection()
        {
            using (World world = new World())
            {
                Assert.True(ShopReady(world.Start()));
                NoAdsButton button = World.Find<NoAdsButton>();
                // Payments are not set to succeed here, so the button stays, ads stay on and no
                // purchase reaches the server.
                button.OnNoAdsPressed();
                world.RunFrames(10);
                Assert.True(button.gameObject.activeSelf);
                Assert.True(AdsManager.Instance.GetAdsEnabled());
                Assert.Equal(0, Purchases(world));

                // With no connection reported, the press opens the no-connection popup instead.
                Application.internetReachability = NetworkReachability.NotReachable;
                button.OnNoAdsPressed();
                Assert.True(world.RunUntil(() => World.Find<PopupNoConnection>() != null, 10));
            }
        }

        [Fact]
        public void NoAdsButtonPaidBuysThroughTheServerAndDisablesAds()
        {
            using (World world = new World())
            {
                Assert.True(ShopReady(world.Start()));
                // Makes test payments succeed, so the no-ads purchase goes on to the server.
                UnityPurchasing.TestPaymentsSucceed = true;
                NoAdsButton button = World.Find<NoAdsButton>();
                button.OnNoAdsPressed();
                Assert.True(world.RunUntil(() => !button.gameObject.activeSelf));
                Assert.True(ProductManager.Instance.HasPurchasedNoAds());
                Assert.False(AdsManager.Instance.GetAdsEnabled());
                // The server records the purchase under the code remove_ads.
                Assert.Contains(world.Server.GetPlayer(PlayerServer.GetStoredPlayerId()).purchases, p => p.productCode == "remove_ads");
            }
        }

        [Fact]
        public void SpecialOfferPopupShowsTheOfferAndItsButtonsWork()
        {
            using (World world = new World())
            {
                world.Start();
                SpecialOfferPopup popup = null;
                Assert.True(world.RunUntil(() => (popup = World.Find<SpecialOfferPopup>()) != null));
                // The popup's text field names, each replaced in place by the text it displays.
                string[] texts = { "m_titleText", "m_subtitleText", "m_bodyText", "m_offerText", "m_offerDescriptorText", "m_cbaButtonText" };
                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i] = ((Text)Host.Scene.Get(popup, texts[i])).text;
                }
                Assert.Equal(new[] { "Starter Pack", "One time only", "1000 coins and the panda", "$0.99", "Was", "Now $0.99" }, texts);

                // Payments are not set to succeed, so the popup stays open and the balance stays
                // at 100 instead of gaining the offer's coins.
                popup.OnCTAPressed();
                world.RunFrames(10);
                Assert.NotNull(World.Find<SpecialOfferPopup>());
                Assert.Equal(100, BankManager.Instance.GetCurrencyBalance("coin"));

                Application.internetReachability = NetworkReachability.NotReachable;
                popup.OnCTAPressed();
                Assert.True(world.RunUntil(() => World.Find<PopupNoConnection>() != null, 10));

                popup.OnClosePressed();
                // Closing must remove the popup within the given limit.
                Assert.True(world.RunUntil(() => World.Find<SpecialOfferPopup>() == null, 60));
            }
        }

        [Fact]
        public void PurchaseMadeBeforeThePlayerExistsIsKeptAndSentOnceItDoes()
        {
            using (World world = new World())
            {
                // Products cached but no player id on the device; the server out of reach.
                Assert.True(ShopReady(world.Start()));
                // Quit saves state. Removing the stored player id and stopping the server then
                // makes the next start run with cached products but no player.
                Engine.SendMessageToAll("OnApplicationQuit");
                world.RunFrames(10);
                PlayerPrefs.DeleteKey(PlayerServer.PLAYER_ID_KEY);
                PlayerPrefs.Save();
                world.StopServer();
                world.Start(30);

                UnityPurchasing.TestPaymentsSucceed = true;
                Assert.True(world.RunUntil(() => ProductManager.Instance.GetNoAdsProduct() != null));
                World.Find<NoAdsButton>().OnNoAdsPressed();
                world.RunFrames(5);
                // The paid purchase is held in the products_restore pref until a player exists to
                // send it for.
                Assert.True(PlayerPrefs.HasKey("products_restore"));

                world.StartServer();
                // Once the server is back, the player is created and the held purchase sent; the
                // pref is then cleared.
                Assert.True(world.RunUntil(() => ProductManager.Instance.HasPurchasedNoAds(), 900));
                Assert.False(PlayerPrefs.HasKey("products_restore"));
                world.Restart();
                // After a restart there is still a single purchase request, so the held purchase
                // is not sent twice.
                Assert.Equal(1, Purchases(world));
            }
        }

        [Fact]
        public void PendingChangesCountInBalancesUntilTheServerConfirmsThem()
        {
            using (World world = new World())
            {
                Assert.True(ShopReady(world.Start()));
                world.StopServer();
                // With the server stopped, the coin purchase still applies locally: 100 drops to
                // 50 and the fox is owned.
                ProductManager.Instance.BuyProduct("item_fox", null);
                world.RunFrames(10);
                Assert.Equal(50, BankManager.Instance.GetCurrencyBalance("coin"));
                // Balances include pending changes, so the remaining 50 still affords the 50-coin
                // fox.
                Assert.True(BankManager.Instance.CanAffordProduct(ProductManager.Instance.GetProduct("item_fox")));
                Assert.True(Owns("item_fox"));

                // A pending -80 on 50 reads as 0, not -30, and the fox is no longer affordable.
                MutationHistoryManager.Instance.DoBankTransaction("coin", -80, "test");
                Assert.Equal(0, BankManager.Instance.GetCurrencyBalance("coin"));
                Assert.False(BankManager.Instance.CanAffordProduct(ProductManager.Instance.GetProduct("item_fox")));

                world.StartServer();
                world.Restart();
                // Both the bank and the inventory mutation must count back to zero once the server
                // has answered.
                Assert.True(world.RunUntil(() => MutationHistoryManager.Instance.GetBankMutation("coin") == 0 && MutationHistoryManager.Instance.GetInventoryMutation("char_fox") == 0));
                // The -80 would take the bank below zero: the server refuses it, the device drops it with the rest.
                Assert.Equal(50, world.Server.GetPlayer(PlayerServer.GetStoredPlayerId()).bank["coin"]);
                Assert.Equal(50, BankManager.Instance.GetCurrencyBalance("coin"));
                Assert.True(Owns("item_fox"));
            }
        }

        [Fact]
        public void ForgedNoAdsRestoreAndItemAreRefused()
        {
            using (World world = new World(false))
            {
                // A new GameServer.Server is assigned and started before the first start.
                world.Server = new GameServer.Server();
                world.StartServer();
                // A restore entry for remove_ads with an empty receipt is placed in
                // products_restore, where a held purchase would be.
                ProductManager.RestoreProductsData forged = new ProductManager.RestoreProductsData();
                forged.products.Add(new ProductManager.ProductData { productDefID = "remove_ads", receipt = "{}", restore = true });
                PlayerPrefs.SetString("products_restore", JsonUtility.ToJson(forged));
                Assert.True(ShopReady(world.Start()));
                // Grants the no-ads item directly as an inventory mutation.
                MutationHistoryManager.Instance.DoInventoryTransaction("no_ads_item", 1);
                // A character the store sells may still be won in play.
                MutationHistoryManager.Instance.DoInventoryTransaction("char_panda", 1);
                Assert.True(world.RunUntil(() => MutationHistoryManager.Instance.GetInventoryMutation("char_panda") == 0));
                Assert.False(ProductManager.Instance.HasPurchasedNoAds());
                Assert.Equal(1, world.Server.GetPlayer(PlayerServer.GetStoredPlayerId()).inventory["char_panda"]);
                // The server keeps the char_panda grant but answers the remove_ads restore with
                // 403, so no-ads stays unpurchased.
                Assert.Contains(world.Server.GetRequests(), r => r.path == "/economy/app-store-purchase" && r.status == 403);
            }
        }

        [Fact]
        public void SecondPurchaseWhileOneIsInProgressIsIgnored()
        {
            using (World world = new World())
            {
                Assert.True(ShopReady(world.Start()));
                UnityPurchasing.TestPaymentsSucceed = true;
                List<string> results = new List<string>();
                // BuyNoAds waits on payment; the fox purchase made meanwhile is dropped without a
                // callback and without spending coin, so the balance stays at 100.
                ProductManager.Instance.BuyNoAds((p, r) => results.Add(p.code + " " + r));
                ProductManager.Instance.BuyProduct("item_fox", (p, r) => results.Add(p.code + " " + r));
                Assert.Equal(100, BankManager.Instance.GetCurrencyBalance("coin"));
                Assert.True(world.RunUntil(() => results.Count > 0));
                // Extra frames let any late callback for the fox arrive before the results are
                // compared.
                world.RunFrames(10);
                Assert.Equal(new[] { "remove_ads SUCCESS" }, results);
                Assert.Equal(1, Purchases(world));
            }
        }
    }
}
