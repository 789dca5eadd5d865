/*
 * The device's player. At start a player id kept on the device is reused (the server client is
 * authenticated with it); otherwise the player is created on the server, and tried again a while
 * later if that fails.
 */
using System.Collections;
using Core.Utils;
using KangaServer;

public class PlayerHandler : MonoSingleton<PlayerHandler>, PlayerServer.IDelegate
{
    private const float CREATE_PLAYER_RETRY_SECONDS = 10f;

    protected PlayerServer m_playerServer;

    protected override void Init()
    {
        m_playerServer = new PlayerServer(this);

        string playerId = PlayerServer.GetStoredPlayerId();
        if (!string.IsNullOrEmpty(playerId))
        {
            MonoSingleton<Evrario.Server>.Instance.SetAuthPlayer(playerId);
        }
        else
        {
            CreatePlayer();
        }
    }

    public bool HasAuthPlayer()
    {
        return !string.IsNullOrEmpty(PlayerServer.GetStoredPlayerId());
    }

    protected virtual void CreatePlayer()
    {
        m_playerServer.CreatePlayer(null);
    }

    public void CreatePlayerFail()
    {
        Invoke(CreatePlayer, CREATE_PLAYER_RETRY_SECONDS);
    }
}
