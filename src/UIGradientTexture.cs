/*
 * Widget that draws a horizontal gradient. After the base fill it adds one quad per pair of
 * neighbouring gradient keys. Each key sits across the widget width at its time and is tinted by
 * the widget colour times the key colour.
 */
using UnityEngine;

public class UIGradientTexture : UIWidget {
	[HideInInspector]
	[SerializeField]
	private Shader mShader;

	[SerializeField]
	[HideInInspector]
	private Gradient mGradient;

	public Gradient gradient {
		get {
			if ( mGradient == null ) {
				// Goes through the setter, so a new empty gradient also marks the widget changed.
				gradient = new Gradient();
			}

			return mGradient;
		}

		set {
			if ( mGradient != value ) {
				mGradient = value;
				MarkAsChanged();
			}
		}
	}

	public override Shader shader {
		get {
			if ( mShader == null ) {
				mShader = Shader.Find( "Unlit/Vertex Gradient (Opaque)" );
			}

			return mShader;
		}
	}

	override public void OnFill( BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols ) {
		base.OnFill( verts, uvs, cols );

		int offset = verts.size;
		Color32 color = this.color;
		Vector4 dims  = drawingDimensions;

		var startX = dims.x;
		var startY = dims.y;
		var endY   = dims.w;

		var uvStartX = 0f;
		var uvStartY = 0f;
		var uvEndY   = 1f;

		Color32 currColor = color;

		for ( int i = 0, imax = gradient.colorKeys.Length; i < imax; i++ ) {
			GradientColorKey colorKey = mGradient.colorKeys[i];

			currColor = color * colorKey.color;

			startX = Mathf.Lerp( dims.x, dims.z, colorKey.time );

			uvStartX = colorKey.time;

			// End keys add two vertices and swap the top and bottom values; inner keys add four,
			// closing one quad and opening the next, so the winding stays the same.
			if ( i == 0 || i == imax - 1 ) {
				verts.Add( new Vector3( startX, startY ) );
				verts.Add( new Vector3( startX, endY ) );

				uvs.Add( new Vector2( uvStartX, uvStartY ) );
				uvs.Add( new Vector2( uvStartX, uvEndY ) );

				// Swaps without a temporary: with startY 2 and endY 5, startY becomes -3, then
				// endY becomes 2, then startY becomes 5.
				startY = startY - endY;
				endY   = endY + startY;
				startY = endY - startY;

				uvStartY = uvStartY - uvEndY;
				uvEndY   = uvEndY + uvStartY;
				uvStartY = uvEndY - uvStartY;

				cols.Add( currColor );
				cols.Add( currColor );
			} else {
				verts.Add( new Vector3( startX, startY ) );
				verts.Add( new Vector3( startX, endY ) );
				verts.Add( new Vector3( startX, endY ) );
				verts.Add( new Vector3( startX, startY ) );

				uvs.Add( new Vector2( uvStartX, uvStartY ) );
				uvs.Add( new Vector2( uvStartX, uvEndY ) );
				uvs.Add( new Vector2( uvStartX, uvEndY ) );
				uvs.Add( new Vector2( uvStartX, uvStartY ) );

				cols.Add( currColor );
				cols.Add( currColor );
				cols.Add( currColor );
				cols.Add( currColor );
			}
		}

		if ( onPostFill != null ) {
			onPostFill( this, offset, verts, uvs, cols );
		}
	}
}
