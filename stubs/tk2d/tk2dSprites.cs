// Stand-in for 2D Toolkit's sprites and sprite collections (plug-in not rebuilt): tk2dSpriteCollectionData,
// tk2dSpriteDefinition, tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, tk2dTiledSprite and tk2dSystem. There is no
// sprite art: a collection gives every sprite name an id (the same name always the same id) and a definition of
// 100 x 100 units; a sprite keeps its sprite id, colour, scale, flips and dimensions; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
	public Vector3[] boundsData = { Vector3.zero, new Vector3(100, 100, 0) };   // centre, size

	public Bounds GetBounds() => new Bounds(boundsData[0], boundsData[1]);
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	static readonly List<string> names = new List<string>();
	static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

	public int GetSpriteIdByName(string name) => IdOf(name);

	internal static int IdOf(string name)
	{
		if (!ids.TryGetValue(name, out int id))
		{
			ids[name] = id = names.Count;
			names.Add(name);
		}
		return id;
	}

	internal static tk2dSpriteDefinition Definition(int id) => new tk2dSpriteDefinition { name = id >= 0 && id < names.Count ? names[id] : "" };
}

[RequireComponent(typeof(MeshRenderer))] // tk2d draws a sprite with its mesh renderer
public class tk2dBaseSprite : MonoBehaviour
{
	public int spriteId;
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public bool FlipX, FlipY;

	// Any collection names sprites the same way, so a sprite without one still finds its ids.
	public int GetSpriteIdByName(string name) => tk2dSpriteCollectionData.IdOf(name);

	public void SetSprite(int newSpriteId) => spriteId = newSpriteId;
	public void SetSprite(string spriteName) => spriteId = GetSpriteIdByName(spriteName);

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId) => spriteId = newSpriteId;

	public void SetSprite(tk2dSpriteCollectionData newCollection, string spriteName) => SetSprite(newCollection, GetSpriteIdByName(spriteName));

	public tk2dSpriteDefinition CurrentSprite => GetCurrentSpriteDef();
	public tk2dSpriteDefinition GetCurrentSpriteDef() => tk2dSpriteCollectionData.Definition(spriteId);

	// The sprite's local bounds: its definition's, scaled.
	public Bounds GetBounds()
	{
		Bounds b = GetCurrentSpriteDef().GetBounds();
		return new Bounds(Vector3.Scale(b.center, scale), Vector3.Scale(b.size, scale));
	}
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(100, 100);
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(100, 100);
}

public static class tk2dSystem
{
	public static T LoadResourceByName<T>(string name) where T : Object => Resources.Load<T>(name);
}
