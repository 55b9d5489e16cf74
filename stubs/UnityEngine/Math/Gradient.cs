// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey (Unity engine): colour and alpha keys blended linearly.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha, time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		/// <summary>
		/// These are public fields holding the gradient's own arrays, so editing an element changes
		/// the gradient. Unity's colorKeys and alphaKeys properties return copies.
		/// </summary>
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = (GradientColorKey[])colorKeys.Clone();
			this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
		}

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = colorKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && colorKeys[i].time < time) i++;
				if (i == 0) c = colorKeys[0].color;
				else if (i == n) c = colorKeys[n - 1].color;
				else
				{
					GradientColorKey a = colorKeys[i - 1], b = colorKeys[i];
					c = Color.Lerp(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
				}
			}
			c.a = 1f;
			n = alphaKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && alphaKeys[i].time < time) i++;
				if (i == 0) c.a = alphaKeys[0].alpha;
				else if (i == n) c.a = alphaKeys[n - 1].alpha;
				else
				{
					GradientAlphaKey a = alphaKeys[i - 1], b = alphaKeys[i];
					c.a = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
				}
			}
			return c;
		}
	}
}
