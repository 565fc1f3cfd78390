/*
 * Declares a single-method contract for playing an audio file given its name.
 */
namespace WelmeBex.Utils
{
	public interface IAudio
	{
		void PlayAudioFile(string fileName);
	}
}
