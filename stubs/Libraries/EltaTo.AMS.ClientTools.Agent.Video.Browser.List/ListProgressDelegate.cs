// Stand-in for the EltaTo.AMS.ClientTools library: the progress event type of the list agents.
namespace EltaTo.AMS.ClientTools.Agent.Video.Browser.List
{
    /// <summary>
    /// Progress of a list fetch, 0..100.
    /// </summary>
    public delegate void ListProgressDelegate(object sender, double progress);
}
