/*
 * Base of the server wrappers: the behaviour they work for, whose request group tags their
 * requests so its callbacks are dropped when it goes.
 */
namespace KangaServer
{
    public class BaseServer
    {
        private Core.Utils.RequestBaseBehaviour m_owner;

        public BaseServer(Core.Utils.RequestBaseBehaviour owner)
        {
            m_owner = owner;
        }

        public string GetRequestGroup()
        {
            if (m_owner == null)
            {
                return string.Empty;
            }
            return m_owner.GetRequestGroup();
        }
    }
}
