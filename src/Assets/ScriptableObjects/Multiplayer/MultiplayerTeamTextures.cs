/*
 * Serialized asset holding per-team presentation data: each entry pairs a team name with its
 * colour, UI sprites, hat sprites with offsets, cue texture and spotlight sprite.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Pool Panic/Team Textures")]
public class MultiplayerTeamTextures : ScriptableObject
{
	[System.Serializable]
	public class TeamTextures
	{
		public PoolPanicLanguage.Words teamName;
		public Color teamColor;
		public Sprite teamColorBg;
		public Sprite teamColorBar;
		public Sprite[] hatTextures;
		public Vector3[] hatOffsets;
		public Texture teamCueTexture;
		public Sprite teamSpotlightSprite;
	}

	public TeamTextures[] teamTextures;
}
