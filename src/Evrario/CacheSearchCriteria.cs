/*
 * Asks the server client to answer a request's cache callback with only the objects of one type,
 * searched across all cached answers.
 */
namespace Evrario
{
    public class CacheSearchCriteria
    {
        public System.Type type;
        // false: the network answer is handed on whole; only the cache answer is searched.
        public bool includeInServerResponse = false;
    }
}
