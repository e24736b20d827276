namespace Nordarex
{
    /// <summary>
    /// Base of the save data managers. Initialize must run before Load or Save.
    /// </summary>
    public abstract class DataManagerBase
    {
        protected bool m_isInitialized = false;

        public abstract bool Initialize();
        public abstract bool Save();
        public abstract bool Load();
    }
}
