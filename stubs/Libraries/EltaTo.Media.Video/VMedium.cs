// Stand-in for the EltaTo.Media.Video library: a medium (disc or file) holding video programs.
using System;
using System.Collections.Generic;
using EltaTo.Media.Generic;

namespace EltaTo.Media.Video
{
    public class VMedium : MediaItemWithArt
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
        public string Title { get; set; }
        public string TitleDisplay { get; set; }
        public MediumKind Kind { get; set; }

        /// <summary>
        /// Guids of the programs on this medium.
        /// </summary>
        public List<Guid> Programs { get; set; } = new List<Guid>();

        public VMedium(string title, string titleDisplay)
        {
            Title = title;
            TitleDisplay = titleDisplay;
        }

        public VMedium DeepClone()
        {
            return new VMedium(Title, TitleDisplay) { Guid = Guid, Kind = Kind, ArtMD5 = ArtMD5, Programs = new List<Guid>(Programs) };
        }
    }
}
