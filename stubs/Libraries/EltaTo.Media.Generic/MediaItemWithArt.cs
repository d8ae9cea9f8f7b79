// Stand-in for the EltaTo.Media.Generic library: base of media items that carry cover art.
namespace EltaTo.Media.Generic
{
    public class MediaItemWithArt
    {
        /// <summary>
        /// Lower-case MD5 of the cover art; "" when there is none.
        /// </summary>
        public string ArtMD5 { get; set; } = "";
    }
}
