// Stand-in for the EltaTo.Storage library: what a stored item is (selects storage and cover art).
namespace EltaTo.Storage
{
    public enum MediaKind
    {
        Video,
        VideoSeries,
        Movie,
        Art,
        Disk,
    }
}
