/*
 * Asset for a selectable character, holding its display name, an optional replacement head and
 * material swaps.
 */
using UnityEngine;

public class PlayerCharacter : ScriptableObject
{
	[System.Serializable]
	public class MaterialReplace
	{
		public Material find;
		public Material replace;
	}

	public MaterialReplace[] replacementMaterials;

	public KnightHead replacementHead;

	public string displayName = "Player";
}
