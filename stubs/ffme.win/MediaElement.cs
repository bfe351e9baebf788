// Stand-in for Unosquare.FFME's MediaElement (assembly ffme.win), which no registry serves.
// It holds only the members that the program calls and hands the playing on to WPF's own
// MediaElement; no FFmpeg is loaded, since WPF decodes the stream itself.
using System;
using System.IO;
using System.Windows.Controls;

namespace Unosquare.FFME
{
    public class MediaElement : Decorator
    {
        private readonly System.Windows.Controls.MediaElement player = new System.Windows.Controls.MediaElement
        {
            LoadedBehavior = MediaState.Manual,
            UnloadedBehavior = MediaState.Manual
        };

        public MediaElement()
        {
            Child = player;
        }

        public static string FFmpegDirectory { get; set; }

        public static void LoadFFmpeg()
        {
            if (!Directory.Exists(FFmpegDirectory))
            {
                throw new DirectoryNotFoundException(FFmpegDirectory);
            }
        }

        public MediaState LoadedBehavior { get; set; } = MediaState.Play;

        public bool IsPlaying { get; private set; }

        public double Volume
        {
            get { return player.Volume; }
            set { player.Volume = value; }
        }

        public Uri Source
        {
            get { return player.Source; }
            set
            {
                player.Source = value;
                if (LoadedBehavior == MediaState.Play)
                {
                    player.Play();
                    IsPlaying = true;
                }
            }
        }

        public void Stop()
        {
            player.Stop();
            IsPlaying = false;
        }
    }
}
