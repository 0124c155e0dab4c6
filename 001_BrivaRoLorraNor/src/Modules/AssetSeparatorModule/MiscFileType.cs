/*
 * Lists two file kinds, textures and audio clips, as enum values.
 */
namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
	public enum MiscFileType
	{
		Texture,
		AudioClip
	}
}
