using UnityEngine;

namespace Nordarex
{
	public static class DebugUtils
	{
		public static void Log(object message)
		{
			Debug.Log(message);
		}

		public static void LogWarning(object message)
		{
			Debug.LogWarning(message);
		}

		public static void LogError(object message)
		{
			Debug.LogError(message);
		}

		// Logs the message as an error when obj is null (or a destroyed engine object).
		public static void AssertIsNotNull(object obj, string message)
		{
			if (obj == null || (obj is Object engineObject && engineObject == null))
			{
				LogError(message);
			}
		}

		public static void Quit()
		{
			Application.Quit();
		}
	}
}
