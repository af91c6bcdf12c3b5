/*
 * A theme's colors and gradient, looked up by ThemeUpdateFlag.
 */
using UnityEngine;

[System.Serializable]
public class ThemeData
{
	public Color color1;
	public Color color2;
	public Color color3;

	public Gradient gradient1;

	public Color GetColor(ThemeUpdateFlag flag)
	{
		// Flags other than the three color flags give red.
		Color color = Color.red;
		
		if (flag == ThemeUpdateFlag.color1)
		{
			color = color1;
		}
		else if (flag == ThemeUpdateFlag.color2)
		{
			color = color2;
		}
		else if (flag == ThemeUpdateFlag.color3)
		{
			color = color3;
		}

		return color;
	}

	public Gradient GetGradient(ThemeUpdateFlag flag)
	{
		// Flags other than gradient1 get a new default Gradient rather than null.
		Gradient gradient = new Gradient();

		if (flag == ThemeUpdateFlag.gradient1)
		{
			gradient = gradient1;
		}

		return gradient;
	}
}
