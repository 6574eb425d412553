// Stand-in for 2D Toolkit: a camera's zoom, text meshes and sprites as plain components that
// hold their values; nothing is drawn.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public float ZoomFactor = 1f;
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text { get; set; } = string.Empty;
	public Color color { get; set; } = new Color( 1f, 1f, 1f );
	public Color color2 { get; set; } = new Color( 1f, 1f, 1f );
}

public class tk2dSprite : MonoBehaviour
{
	public Color color { get; set; } = new Color( 1f, 1f, 1f );
	public Vector3 scale { get; set; } = new Vector3( 1f, 1f, 1f );
}
