namespace Core.Utils
{
    /// <summary>
    /// A behaviour that sends server requests under its own request group. When it is destroyed
    /// the group is cancelled, so no callback reaches a destroyed object.
    /// </summary>
    public class RequestBaseBehaviour : BaseBehaviour
    {
        private static int s_nextRequestGroup = 0;

        private string m_requestGroup;

        public string GetRequestGroup()
        {
            if (m_requestGroup == null)
            {
                s_nextRequestGroup++;
                m_requestGroup = GetType().Name + "_" + s_nextRequestGroup;
            }
            return m_requestGroup;
        }

        protected override void Awake()
        {
            base.Awake();
            // A clone of a prefab copies the field; each object gets its own group.
            m_requestGroup = null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (m_requestGroup != null && MonoSingleton<Evrario.Server>.HasInstance)
            {
                MonoSingleton<Evrario.Server>.Instance.CancelRequestGroup(m_requestGroup);
            }
        }
    }
}
