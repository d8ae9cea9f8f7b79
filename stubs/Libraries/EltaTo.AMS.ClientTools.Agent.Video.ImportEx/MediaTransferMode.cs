// Stand-in for the EltaTo.AMS.ClientTools.Agent.Video.ImportEx library: how an import treats the source files.
namespace EltaTo.AMS.ClientTools.Agent.Video.ImportEx
{
    public enum MediaTransferMode
    {
        Copy,
        Move,
        MakeIndex,
    }
}
