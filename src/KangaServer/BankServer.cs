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

        public BankServer(IDelegate myDelegate) : base(myDelegate as Core.Utils.RequestBaseBehaviour)
        {
            m_delegate = myDelegate;
        }

        public void GetBank()
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "bank";
            request.cacheToDisk = true;

            KangaRequests.BaseOptions options = new KangaRequests.BaseOptions();
            options.UpdateArgs(request.requestData.args);
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, GetRequestGroup(),
                (Hashtable error) => m_delegate.GetBankFail(),
                m_delegate.GetBankSuccess,
                m_delegate.GetBankCacheSuccess, 0, null);
        }

        public void GetCurrencies()
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "currencies";

            KangaRequests.BaseOptions options = new KangaRequests.BaseOptions();
            options.UpdateArgs(request.requestData.args);
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, GetRequestGroup(),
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
                null, 0, null);
        }
    }
}
