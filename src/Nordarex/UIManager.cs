/*
 * Runs the base initialization, marks the manager initialized, and reports success
 * unconditionally.
 */
namespace Nordarex
{
    public class UIManager : UIManagerBase
    {
        public override bool Initialize(bool enableFadeAnim)
        {
            base.Initialize(enableFadeAnim);

            m_isInitialized = true;

            return true;
        }
    }
}
