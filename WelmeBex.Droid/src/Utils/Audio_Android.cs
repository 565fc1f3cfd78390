/*
 * Plays a sound from the app's assets with a new MediaPlayer, starting it when prepared and
 * releasing it when playback completes.
 */
using Android.App;
using Android.Media;
using WelmeBex.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(WelmeBex.Droid.Utils.Audio_Android))]

namespace WelmeBex.Droid.Utils
{
    public class Audio_Android : IAudio
    {
        public void PlayAudioFile(string fileName)
        {
            // Plays asynchronously once prepared; the player is released when playback completes.
            var player = new MediaPlayer();
            var fd = global::Android.App.Application.Context.Assets.OpenFd(fileName);
            player.Prepared += (s, e) =>
            {
                player.Start();
            };
            player.Completion += (s, e) =>
            {
                player.Release();
            };

            // Offset and length select this asset's bytes inside the packaged file's descriptor.
            player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
            player.Prepare();
        }
    }
}
