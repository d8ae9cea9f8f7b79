// Stand-in for the EltaTo.Media.Generic library: audience ratings (MPAA and US TV) and their texts.
namespace EltaTo.Media.Generic
{
    public enum AudienceRating
    {
        NotRated,
        TVY,
        TVY7,
        G,
        PG,
        PG13,
        TV14,
        R,
        TVMA,
        NC17,
        Unrated,
        X,
    }

    public static class AudienceRatingHelper
    {
        public static string ToPrettyString(AudienceRating rating)
        {
            switch (rating)
            {
                case AudienceRating.NotRated:
                    return "Not Rated";
                case AudienceRating.TVY:
                    return "TV-Y";
                case AudienceRating.TVY7:
                    return "TV-Y7";
                case AudienceRating.PG13:
                    return "PG-13";
                case AudienceRating.TV14:
                    return "TV-14";
                case AudienceRating.TVMA:
                    return "TV-MA";
                case AudienceRating.NC17:
                    return "NC-17";
                default:
                    return rating.ToString();
            }
        }
    }
}
