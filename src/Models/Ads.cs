/*
 * Holds an ad's image reference and its link as two strings.
 */
namespace evmefen.Models
{
    class Ads
    {
        public string AdImg { get; set; }
        public string Link { get; set; }
    }
}
