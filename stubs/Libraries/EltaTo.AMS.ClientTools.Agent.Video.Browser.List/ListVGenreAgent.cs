// Stand-in for the EltaTo.AMS.ClientTools library: the agent that lists the video genres of an AMS media server.

namespace EltaTo.AMS.ClientTools.Agent.Video.Browser.List
{
    /// <summary>
    /// Reads the server's video genres (GET video/genres).
    /// </summary>
    public class ListVGenreAgent : ListNamesAgent<string>
    {
        public ListVGenreAgent(AMSServerAddress server)
            : base(server, "video/genres", name => name)
        {
        }
    }
}
