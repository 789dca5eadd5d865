/*
 * The settings manager of this game: the server's "GameSettings" object is read as a
 * PlankGameSettings (registered with the response reader as GameSettings' subclass). Registered
 * as GameSettingsManager, so it must be created before anything reads GameSettingsManager.Instance.
 */
using Core.Utils;
using Evrario;

namespace PlankServerObjects
{
    public class PlankGameSettingsManager : GameSettingsManager
    {
        public static new PlankGameSettingsManager Instance
        {
            get
            {
                return MonoSingleton<GameSettingsManager>.GetTypedInstance<PlankGameSettingsManager>();
            }
        }

        protected override void Initialize()
        {
            ResponseObjectHandler.RegisterSubclass(typeof(EvrarioObjects.GameSettings), typeof(PlankGameSettings));
            m_gameSettings = new PlankGameSettings();
        }

        public new PlankGameSettings GetGameSettings()
        {
            return base.GetGameSettings() as PlankGameSettings;
        }
    }
}
