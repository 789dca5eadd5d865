/*
 * Fetches quests by queueing a disk-cached GET request on the shared Server singleton, with the
 * caller's options written into its args and its callbacks passed through.
 */
using System;
using System.Collections;
using Evrario;
using Core.Utils;

namespace KangaRequests
{
  public static class Quests
  {
    public class QuestsOptions: BaseOptions
    {
      public QuestsOptions() : base() { }

      /// <summary>
      /// Adds nothing beyond the args the base options already write.
      /// </summary>
      public override void UpdateArgs(Hashtable args)
      {
        base.UpdateArgs(args);
      }
    }

    public static void GetQuests(
      Quests.QuestsOptions options,
      Action<Hashtable> errorCallback,
      Action<ResponseObjectHandler> successCallback,
      Action<ResponseObjectHandler> cacheCallback
    )
    {
      Request request = new Request();
      request.method = "GET";
      request.endpoint = "quests";
      request.cacheToDisk = true;

      // Options fill the args before queueing, so the queued request carries them.
      options.UpdateArgs(request.requestData.args);

      string requestGroupId = options.requestGroupId;

      MonoSingleton<Server>.Instance.QueueRequest(
        request,
        requestGroupId,
        errorCallback,
        successCallback,
        cacheCallback,
        options.cacheTimeOut
      );
    }
  }
}
