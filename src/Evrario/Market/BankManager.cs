/*
 * Keeps the latest bank response for the player and answers balance and affordability queries from
 * it. On Init it creates a BankServer with itself as delegate and fetches bank and currencies, and
 * it fetches both again on new-player and account-swap events. The cache and the network success
 * callbacks both store the response handler, and only the network one raises the bank-fetched
 * event. Balances always add the pending bank mutation for the currency from
 * MutationHistoryManager.
 */
using Core.Utils;
using UnityEngine;
using EvrarioObjects;
using System.Collections.Generic;
using Evrario.Utils;

namespace Evrario.Market
{
    public class BankManager : MonoSingleton<BankManager>, KangaServer.BankServer.IDelegate
    {
        private KangaServer.BankServer m_bankServer;
        private ResponseObjectHandler m_responseObjectHandler;

        protected override void Init()
        {
            m_bankServer = new KangaServer.BankServer(this);
            m_bankServer.GetBank();
            m_bankServer.GetCurrencies();
        }

        protected override void Awake()
        {
            base.Awake();
            EvrarioEvents.PlayerSwappedAccount += HandleSwappedAccount;
            EvrarioEvents.NewPlayer += HandleNewPlayer;
        }

        /// <summary>
        /// Uses m_bankServer, which only Init assigns, so these handlers rely on Init having run
        /// first.
        /// </summary>
        void HandleNewPlayer(Player player)
        {
            m_bankServer.GetBank();
            m_bankServer.GetCurrencies();
        }

        void HandleSwappedAccount(Player player)
        {
            m_bankServer.GetBank();
            m_bankServer.GetCurrencies();
        }

        /// <summary>
        /// Takes the first hit from the stored response, or else its helper object. Returns null
        /// until a success callback has stored a response.
        /// </summary>
        Bank GetBankObjectFromCache()
        {
            Bank bank = null;
            if (m_responseObjectHandler != null)
            {
                bank = m_responseObjectHandler.GetHitFromIndex<Bank>(0);
                if (bank == null)
                {
                    bank = m_responseObjectHandler.GetHelperObject<Bank>();
                }
            }
            return bank;
        }
        public bool CanAffordProduct(Product product)
        {
            Bank bank = GetBankObjectFromCache();

            string currencyCode = product.GetCostCurrency();
            int productCost = product.GetCost();
            int bankMutation = MutationHistoryManager.Instance.GetBankMutation(currencyCode);

            // Example: balance 100, pending mutation -30 and cost 70 give 70 >= 70, so true; cost
            // 71 gives false. With no bank, or no entry for the currency, the answer is false even
            // when pending mutations are positive.
            if (bank != null && bank.balances.ContainsKey(currencyCode))
            {
                int balance = bank.balances[currencyCode];

                if (balance + bankMutation >= productCost)
                {
                    return true;
                }
            }

            return false;
        }

        public int GetCurrencyBalance(string currencyCode)
        {
            Bank bank = GetBankObjectFromCache();

            int currencyBalance = 0;

            if (bank != null && bank.balances.ContainsKey(currencyCode))
            {
                currencyBalance = bank.balances[currencyCode];
            }

            int bankMutation = MutationHistoryManager.Instance.GetBankMutation(currencyCode);

            currencyBalance += bankMutation;

            // Clamped at zero: balance 20 with mutation -50 gives -30, which is returned as 0. A
            // missing currency starts at 0, so only the mutation counts.
            currencyBalance = Mathf.Max(0, currencyBalance);

            return currencyBalance;
        }

        public void GetBankCacheSuccess(ResponseObjectHandler responseObjectHandler)
        {
            m_responseObjectHandler = responseObjectHandler;
        }

        public void GetBankSuccess(ResponseObjectHandler responseObjectHandler)
        {
            m_responseObjectHandler = responseObjectHandler;

            EvrarioEvents.SendBankFetchedEvent();
        }

        public void GetBankFail()
        {
        }

        public void GetCurrenciesSuccess(List<Currency> currencies)
        {
        }

        public void GetCurrenciesFail()
        {
        }
    }
}
