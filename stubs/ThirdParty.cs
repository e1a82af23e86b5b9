// Stand-ins for the two third-party view components that src/ uses: HyphenationJpn (line-broken text) and FadeImage (a full-screen fade).
using UnityEngine;
using UnityEngine.UI;

/// <summary>Shows a string in the Text on its object and keeps it in str.</summary>
public class HyphenationJpn : MonoBehaviour
{
	public string str;
	public int maxFontSize { get { return GetComponent<Text>().fontSize; } set { GetComponent<Text>().fontSize = value; } }

	public void SetText(string text)
	{
		str = text;
		GetComponent<Text>().text = text;
	}
}

/// <summary>A full-screen graphic: Range 0 is clear, 1 covers the screen.</summary>
public class FadeImage : Graphic
{
	float range;
	public float Range { get { return range; } set { range = Mathf.Max(0f, Mathf.Min(1f, value)); } }
}
