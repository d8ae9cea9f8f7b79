// Stand-in for the EltaTo.Media.Generic library: aspect ratios of a video and their texts.
namespace EltaTo.Media.Generic
{
    public enum AspectRatio
    {
        None,
        Standard,
        Widescreen,
        ThirtyFiveMM,
        Cinemascope,
        Anamorphic,
        Digital,
    }

    public static class AspectRatioHelper
    {
        public static string ToLongString(AspectRatio ratio)
        {
            switch (ratio)
            {
                case AspectRatio.Standard:
                    return "Standard (4:3)";
                case AspectRatio.Widescreen:
                    return "Widescreen (16:9)";
                case AspectRatio.ThirtyFiveMM:
                    return "35 mm (1.85:1)";
                case AspectRatio.Cinemascope:
                    return "Cinemascope (2.35:1)";
                case AspectRatio.Anamorphic:
                    return "Anamorphic (2.39:1)";
                case AspectRatio.Digital:
                    return "Digital";
                default:
                    return "";
            }
        }
    }
}
