using UnityEngine;

/// <summary>
/// Character stats files, one JSON text per hero, hero level and enemy type, in
/// Resources/CharacterData.
/// </summary>
public class TDCharacterData
{
	/// <summary>
	/// The text of CharacterData/&lt;name&gt;, or null when there is no such file.
	/// </summary>
	public static string GetFile(string name)
	{
		TextAsset asset = (TextAsset)Resources.Load("CharacterData/" + name, typeof(TextAsset));
		return asset == null ? null : asset.text;
	}
}
