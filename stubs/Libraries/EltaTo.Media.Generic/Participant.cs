// Stand-in for the EltaTo.Media.Generic library: a person, named "Last;Suffix;First;Middle".
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace EltaTo.Media.Generic
{
    public class Participant
    {
        /// <summary>
        /// The encoded name "Last;Suffix;First;Middle"; two participants are equal when it is.
        /// </summary>
        public string Name { get; set; }

        public Participant(string name)
        {
            Name = name ?? "";
        }

        /// <summary>
        /// "First Middle Last Suffix" without the empty parts.
        /// </summary>
        [JsonIgnore]
        public string Display
        {
            get
            {
                string[] p = (Name ?? "").Split(';');
                var parts = new List<string>();
                foreach (int i in new[] { 2, 3, 0, 1 })
                {
                    if (i < p.Length && p[i].Trim().Length > 0)
                    {
                        parts.Add(p[i].Trim());
                    }
                }
                return string.Join(" ", parts);
            }
        }

        public override bool Equals(object obj)
        {
            Participant other = obj as Participant;
            return other != null && string.Equals(Name, other.Name, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return (Name ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return Display;
        }
    }

    /// <summary>
    /// A participant in a given part, as a search filter (the program passes none).
    /// </summary>
    public class Participation
    {
    }
}
