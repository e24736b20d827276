/*
 * Base for UI managers; Initialize returns true unless a subclass overrides it.
 */
namespace Nordarex
{
    public abstract class UIManagerBase
    {
        protected bool m_isInitialized = false;

        public virtual bool Initialize(bool enableFadeAnim)
        {
            return true;
        }
    }
}
