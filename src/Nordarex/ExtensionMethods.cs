/*
 * Shorthands for engine objects: showing or hiding a RectTransform through its x scale, setting a
 * single coordinate of a world or local position, and getting or adding a component.
 */
using UnityEngine;

namespace Nordarex
{
	public static class ExtensionMethods
	{
		// Visibility is the scale x: shown at scaleX, hidden at 0 (see UIBase.IsShown).
		public static void Show(this RectTransform rectTransform, bool show, float scaleX = 1.0f)
		{
			// localScale is a Vector3 value, so it is copied, changed and assigned back; y and z
			// keep their values, and Show(true, 0.5f) sets x to 0.5.
			Vector3 scale = rectTransform.localScale;
			scale.x = show ? scaleX : 0.0f;
			rectTransform.localScale = scale;
		}

		public static void Show(this RectTransform rectTransform)
		{
			rectTransform.Show(true);
		}

		public static void Hide(this RectTransform rectTransform)
		{
			rectTransform.Show(false);
		}

		public static void SetPosX(this Transform transform, float x)
		{
			Vector3 pos = transform.position;
			pos.x = x;
			transform.position = pos;
		}

		public static void SetLocalPosX(this Transform transform, float x)
		{
			Vector3 pos = transform.localPosition;
			pos.x = x;
			transform.localPosition = pos;
		}

		public static void SetLocalPosY(this Transform transform, float y)
		{
			Vector3 pos = transform.localPosition;
			pos.y = y;
			transform.localPosition = pos;
		}

		// Returns the existing component, else adds a new one.
		public static T AddComponentNoDupe<T>(this GameObject gameObject) where T : Component
		{
			T component = gameObject.GetComponent<T>();
			if (component == null)
			{
				component = gameObject.AddComponent<T>();
			}
			return component;
		}
	}
}
