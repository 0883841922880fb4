/*
 * Subtypes of step resource. PageLargerImage is computed as vimeo_player_partial + 1, which makes
 * it a new value, 5.
 */
namespace quasaBex.ProjectReader.Interfaces
{
	public enum StepResourceSubType
	{
		presentable_file,
		icon_file,
		vimeo_video,
		vimeo_player,
		vimeo_player_partial,
		Page = presentable_file,
		vimeo = vimeo_player,
		PageLargerImage = vimeo_player_partial + 1,
	}
	
}
