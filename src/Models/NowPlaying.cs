/*
 * Data for the currently playing item: song, headings and image, the show with its presenter and
 * image, the stream URL, a main-stream flag and untyped shoutouts.
 */
using System;
using System.Collections.Generic;

namespace evmefen.Models
{
    class NowPlaying
    {
        public int SongId { get; set; }
        public string Heading { get; set; }
        public string Subheading { get; set; }
        public string ImageUrl { get; set; }
        public string Show { get; set; }
        public string Presenter { get; set; }
        public string ShowImage { get; set; }
        public string StreamUrl { get; set; }
        public bool IsMainStream { get; set; }
        public List<Object> Shoutouts { get; set; }
    }
}
