/*
 * The player's bank (balance per currency code) and the currencies the server knows.
 */
using System.Collections.Generic;

namespace EvrarioObjects
{
    [System.Serializable]
    public class Bank
    {
        public Dictionary<string, int> balances = new Dictionary<string, int>();
    }

    [System.Serializable]
    public class Currency
    {
    }
}
