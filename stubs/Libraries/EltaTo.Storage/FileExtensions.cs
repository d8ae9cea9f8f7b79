// Stand-in for the EltaTo.Storage library: file extensions of the media server's files.
namespace EltaTo.Storage
{
    public static class FileExtensions
    {
        /// <summary>
        /// The metadata sidecar written beside an imported video.
        /// </summary>
        public const string CYBEVAN_MEDIA_VIDEO = ".cmv";
    }
}
