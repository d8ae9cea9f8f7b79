// Stand-in for the Alvotor.MetadataServices.Generic library: the kind of metadata asked for.
namespace Alvotor.MetadataServices.Generic
{
    public enum MetadataType
    {
        Movie,
        TVShow,
        Episode
    }
}
