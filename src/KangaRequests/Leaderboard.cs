/*
 * Reads and posts high scores. GetLeaderboard and PostLeaderboard put the leaderboard codes, and
 * for a post the score, into the args. The two static methods then queue a GET or a PUT to the
 * same endpoint. Both pass on the options' group id and cache timeout and take a cache callback as
 * well as the success callback.
 */
using System.Collections;

namespace KangaRequests
{
    public static class Leaderboard
    {
        public class GetLeaderboard : BaseOptions
        {
            private string[] m_code;

            public GetLeaderboard(string[] codes)
            {
                m_code = codes;
            }

            /// <summary>
            /// With no codes given, an empty array is still sent under "code", so the key is always
            /// present.
            /// </summary>
            public GetLeaderboard()
            {
                m_code = new string[0];
            }

            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);
                // A null codes array from the other constructor is added as a null value, since
                // Hashtable accepts null values.
                args.Add("code", m_code);
            }
        }

        public class PostLeaderboard : BaseOptions
        {
            private int m_score;
            private string[] m_code;

            public PostLeaderboard(int score, string[] codes)
            {
                m_score = score;
                m_code = codes;
            }

            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);
                // The score is a plain int with no range check here, and both keys are added after
                // the base args.
                args.Add("score", m_score);
                args.Add("code", m_code);
            }
        }

        public static void RequestLeaderboardScore(GetLeaderboard options, System.Action<Hashtable> errorCallback,
                                                System.Action<Evrario.ResponseObjectHandler> successCallback,
                                                System.Action<Evrario.ResponseObjectHandler> cacheCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "/high-score";

            options.UpdateArgs(request.requestData.args);
            string requestGroupId = options.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, cacheCallback, options.cacheTimeOut, null);
        }

        public static void PostLeaderboardScore(PostLeaderboard options, System.Action<Hashtable> errorCallback,
                                                System.Action<Evrario.ResponseObjectHandler> successCallback,
                                                System.Action<Evrario.ResponseObjectHandler> cacheCallback)
        {
            Evrario.Request request = new Evrario.Request();
            // This PUT goes to the same endpoint as the read and differs from it only by method
            // and the presence of "score".
            request.method = "PUT";
            request.endpoint = "/high-score";

            options.UpdateArgs(request.requestData.args);
            string requestGroupId = options.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, cacheCallback, options.cacheTimeOut, null);
        }

    }
}
