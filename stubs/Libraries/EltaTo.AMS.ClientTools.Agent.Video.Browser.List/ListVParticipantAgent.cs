// Stand-in for the EltaTo.AMS.ClientTools library: the agent that lists the video participants of an AMS media server.
using EltaTo.Media.Generic;

namespace EltaTo.AMS.ClientTools.Agent.Video.Browser.List
{
    /// <summary>
    /// Reads the server's video participants (GET video/participants).
    /// </summary>
    public class ListVParticipantAgent : ListNamesAgent<Participant>
    {
        public ListVParticipantAgent(AMSServerAddress server)
            : base(server, "video/participants", encoded => new Participant(encoded))
        {
        }
    }
}
