/*
 * Creates the server-side player with the current FTUE A/B test group ID attached, and exposes the
 * shared PlayerHandler singleton typed as this class.
 */
using System.Collections;
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

public class PlankPlayerHandler : PlayerHandler
{
    public static PlankPlayerHandler Instance
    {
        get
        {
            return MonoSingleton<PlayerHandler>.GetTypedInstance<PlankPlayerHandler>();
        }
    }

    protected override void CreatePlayer()
    {
        Dictionary<string, string> abTestData = new Dictionary<string, string>();
        abTestData.Add("FTUE_ABTEST_ID",MonoSingleton<FTUEABGameSettings>.Instance.GetCurrentGroupID());

        m_playerServer.CreatePlayer(new Hashtable(abTestData));
    }
}
