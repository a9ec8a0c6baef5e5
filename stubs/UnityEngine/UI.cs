// Stand-in for Unity's UI, scene manager and Unity Ads (UnityEngine.UI, UnityEngine.SceneManagement,
// UnityEngine.Advertisements): not Unity's code. The UI parts hold their state; a scene load is
// recorded for the host; no ad is ever ready unless a test's own call makes one ready.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	/// <summary>
	/// Its value stays within minValue..maxValue.
	/// </summary>
	public class Slider : MonoBehaviour
	{
		float _value;
		float _maxValue = 1f;

		public float minValue = 0f;

		public float maxValue
		{
			get { return _maxValue; }
			set
			{
				_maxValue = value;
				this.value = _value;
			}
		}

		public float value
		{
			get { return _value; }
			set { _value = Mathf.Clamp(value, minValue, _maxValue); }
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>
		/// The scene asked for during the step, which the host loads after it; null when none.
		/// </summary>
		public static string requested;

		public static void LoadScene(string sceneName)
		{
			requested = sceneName;
		}
	}
}

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	/// <summary>
	/// No placement is ready and Show shows nothing, unless a test has called Ready.
	/// </summary>
	public static class Advertisement
	{
		static readonly Dictionary<string, ShowResult> ready = new Dictionary<string, ShowResult>();

		/// <summary>
		/// For a test's own use only: makes the placement ready, its ad ending with result; null
		/// makes it not ready again.
		/// </summary>
		public static void Ready(string placementId, ShowResult? result)
		{
			ready.Remove(placementId);
			if (result.HasValue)
			{
				ready[placementId] = result.Value;
			}
		}

		public static bool IsReady(string placementId)
		{
			return ready.ContainsKey(placementId);
		}

		public static void Show()
		{
		}

		public static void Show(string placementId, ShowOptions options)
		{
			ShowResult result;
			if (ready.TryGetValue(placementId, out result))
			{
				options.resultCallback(result);
			}
		}
	}
}
