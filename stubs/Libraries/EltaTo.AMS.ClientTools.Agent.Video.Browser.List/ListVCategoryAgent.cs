// Stand-in for the EltaTo.AMS.ClientTools library: the agent that lists the video categories of an AMS media server.

namespace EltaTo.AMS.ClientTools.Agent.Video.Browser.List
{
    /// <summary>
    /// Reads the server's video categories (GET video/categories).
    /// </summary>
    public class ListVCategoryAgent : ListNamesAgent<string>
    {
        public ListVCategoryAgent(AMSServerAddress server)
            : base(server, "video/categories", name => name)
        {
        }
    }
}
