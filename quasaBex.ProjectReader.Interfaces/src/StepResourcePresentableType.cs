/*
 * Kinds of step resource: video is 0, and image and Image share 1.
 */
namespace quasaBex.ProjectReader.Interfaces
{
	public enum StepResourcePresentableType
	{
		video,
		image,
		Image = image,
	}
}
