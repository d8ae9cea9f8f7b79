// Stand-in for the EltaTo.SNEBS library: the service names and message URIs of the event bus.
namespace EltaTo.SNEBS
{
    /// <summary>
    /// Service classes and ids announced on the bus.
    /// </summary>
    public static class SNEBSConstants
    {
        public const string SNEBS_SERVICE_CLASS_MEDIASERVER = "MediaServer";
        public const string SNEBS_SERVICE_ID_AKEMISERVER = "AkemiServer";
        public const string SNEBS_SERVICE_CLASS_MEDIAIMPORTER = "MediaImporter";
        public const string SNEBS_SERVICE_ID_VIDEOIMPORTER = "VideoImporter";
    }

    /// <summary>
    /// Message URIs: each equals its own name.
    /// </summary>
    public static class SNEBSURI
    {
        public const string CATEGORY_ADDED = "CATEGORY_ADDED";
        public const string CATEGORY_EDITED = "CATEGORY_EDITED";
        public const string CATEGORY_REMOVED = "CATEGORY_REMOVED";
        public const string GENRE_ADDED = "GENRE_ADDED";
        public const string GENRE_EDITED = "GENRE_EDITED";
        public const string GENRE_REMOVED = "GENRE_REMOVED";
        public const string PARTICIPANT_ADDED = "PARTICIPANT_ADDED";
        public const string PARTICIPANT_EDITED = "PARTICIPANT_EDITED";
        public const string PARTICIPANT_REMOVED = "PARTICIPANT_REMOVED";
        public const string VIDEO_SERIES_ADDED = "VIDEO_SERIES_ADDED";
        public const string VIDEO_SERIES_EDITED = "VIDEO_SERIES_EDITED";
        public const string VIDEO_SERIES_REMOVED = "VIDEO_SERIES_REMOVED";
        public const string STORAGE_SCAN_COMPLETE = "STORAGE_SCAN_COMPLETE";
    }
}
