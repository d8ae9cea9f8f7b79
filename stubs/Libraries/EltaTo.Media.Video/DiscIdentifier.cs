// Stand-in for the EltaTo.Media.Video library: an identifier of a disc and the algorithm that made it.
namespace EltaTo.Media.Video
{
    public enum DiscIDKind
    {
        FusionIDv1,
        FusionIDv3,
        Microsoft,
    }

    public class DiscIdentifier
    {
        public DiscIDKind Kind { get; }
        public string Identifier { get; }

        public DiscIdentifier(DiscIDKind kind, string identifier)
        {
            Kind = kind;
            Identifier = identifier;
        }
    }
}
