// Stand-in for the EltaTo.Media.Generic library: the kind of medium a video comes on.
namespace EltaTo.Media.Generic
{
    public enum MediumKind
    {
        Generic,
        VideoFile,
        DVD,
        BluRay,
        DVDImage,
        BluRayImage,
    }

    public static class MediumKindHelper
    {
        public static string ToString(MediumKind kind)
        {
            switch (kind)
            {
                case MediumKind.VideoFile:
                    return "Video File";
                case MediumKind.BluRay:
                    return "Blu-ray";
                case MediumKind.DVDImage:
                    return "DVD Image";
                case MediumKind.BluRayImage:
                    return "Blu-ray Image";
                default:
                    return kind.ToString();
            }
        }
    }
}
