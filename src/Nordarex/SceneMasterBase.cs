using UnityEngine;


namespace Nordarex
{
	public abstract class SceneMasterBase : MonoBehaviour
	{
		// Difference with StartScene:
		// -Load occurs before the scene is entered (i.e. while in loading screen)
		// -StartScene occurs when the scene is about to start (after loading screen)
		public abstract bool Load();
		/// <summary>
		/// Load and Unload report success as a bool. StartScene returns nothing.
		/// </summary>
		public abstract bool Unload();
		public abstract void StartScene();
		
		public virtual void NotifyPause() {}
		public virtual void NotifyUnpause() {}
		public virtual void NotifyQuit() {}

		/// <summary>
		/// The base class never sets this. Derived classes must set it once ready.
		/// </summary>
		protected bool m_isInitialized = false;
		
		public bool IsInitialized { get { return m_isInitialized; } }

		/// <summary>
		/// These are virtual so subclasses override them. Hiding them with a new same-named method
		/// would leave the base version unused.
		/// </summary>
		protected virtual void Awake() {}
		protected virtual void Start() {}
		protected virtual void Update() {}
		protected virtual void OnDestroy() {}
	}
}
