// Stand-in for TextMesh Pro's TMPro.TextMeshPro and its settings (plug-in not rebuilt): the text mesh keeps its
// text, colour, gradient, font, sizes, spacing and alignment; nothing is drawn. Its bounds follow the text plainly:
// each character half the font size wide, each line the font size high.
using UnityEngine;

namespace TMPro
{
	public enum TextAlignmentOptions { TopRight }

	// The four corner colours; the game assigns them one by one.
	public struct VertexGradient
	{
		public Color topLeft, topRight, bottomLeft, bottomRight;
	}

	// A font asset comes with its material.
	public class TextMeshProFont : ScriptableObject
	{
		public Material material = new Material();
	}

	public class TextMeshPro : MonoBehaviour
	{
		public string text = "";
		public Color color = Color.white;
		public VertexGradient colorGradient = new VertexGradient { topLeft = Color.white, topRight = Color.white, bottomLeft = Color.white, bottomRight = Color.white };
		public bool enableVertexGradient;
		public TextMeshProFont font;
		public float fontSize = 36;
		public float characterSpacing;
		public float lineSpacing;
		public TextAlignmentOptions alignment;
		public bool isRightToLeft;
		public bool doNotTranslate;   // the game's localisation leaves such a text as it is

		public void ForceMeshUpdate() { }

		public Bounds bounds => new Bounds(Vector3.zero, GetPreferredValues(text));

		// The width and height the given text would take.
		public Vector2 GetPreferredValues(string text)
		{
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
			return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
		}
	}
}
