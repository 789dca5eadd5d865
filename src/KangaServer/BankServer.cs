/*
 * Fetches the player's bank (cached, so the cache answer comes first) and the currencies, and
 * hands the answers to its delegate.
 */
using System.Collections;
using System.Collections.Generic;
using EvrarioObjects;

namespace KangaServer
{
    public class BankServer : BaseServer
    {
        public interface IDelegate
        {
            void GetBankCacheSuccess(Evrario.ResponseObjectHandler objHandler);
            void GetBankSuccess(Evrario.ResponseObjectHandler objHandler);
            void GetBankFail();
            void GetCurrenciesSuccess(List<Currency> currencies);
            void GetCurrenciesFail();
        }

        private IDelegate m_delegate;

        /// <summary>
        /// A delegate that is not a RequestBaseBehaviour gives a null owner. Its requests then
        /// carry an empty request group.
        /// </summary>
        public BankServer(IDelegate myDelegate) : base(myDelegate as Core.Utils.RequestBaseBehaviour)
        {
            m_delegate = myDelegate;
        }

        public void GetBank()
        {
            // Cached to disk with a cache time of 0. The error table is dropped, and the delegate
            // only learns that the fetch failed.
            QueueGet("bank", true,
                (Hashtable error) => m_delegate.GetBankFail(),
                m_delegate.GetBankSuccess,
                m_delegate.GetBankCacheSuccess, 0);
        }

        public void GetCurrencies()
        {
            // Not cached to disk and has no cache callback. Null hits are skipped, so an answer
            // without hits still reports success with an empty list.
            QueueGet("currencies", false,
                (Hashtable error) => m_delegate.GetCurrenciesFail(),
                (Evrario.ResponseObjectHandler objHandler) =>
                {
                    List<Currency> currencies = new List<Currency>();
                    for (int i = 0; i < objHandler.GetNumHits(); i++)
                    {
                        Currency currency = objHandler.GetHitFromIndex<Currency>(i);
                        if (currency != null)
                        {
                            currencies.Add(currency);
                        }
                    }
                    m_delegate.GetCurrenciesSuccess(currencies);
                },
                null, 0);
        }
    }
}
