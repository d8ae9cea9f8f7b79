// Stand-in for the EltaTo.Media.Generic library: the kinds of part a person plays in a program.
using System;

namespace EltaTo.Media.Generic
{
    public enum ParticipantKind
    {
        None,
        Actor,
        Director,
        Producer,
        ExecutiveProducer,
        Creator,
        Writer,
    }

    public static class ParticipantKindHelper
    {
        /// <summary>
        /// Reads a display text ("Executive Producer") or an enum name; anything else is None.
        /// </summary>
        public static ParticipantKind Parse(string text)
        {
            string t = (text ?? "").Replace(" ", "");
            foreach (ParticipantKind kind in Enum.GetValues(typeof(ParticipantKind)))
            {
                if (string.Equals(t, kind.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return kind;
                }
            }
            return ParticipantKind.None;
        }

        public static string ToPrettyString(ParticipantKind kind)
        {
            switch (kind)
            {
                case ParticipantKind.None:
                    return "";
                case ParticipantKind.ExecutiveProducer:
                    return "Executive Producer";
                default:
                    return kind.ToString();
            }
        }
    }
}
