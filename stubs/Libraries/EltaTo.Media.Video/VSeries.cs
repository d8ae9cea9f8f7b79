// Stand-in for the EltaTo.Media.Video library: the series (or collection) a program belongs to.
using System;
using EltaTo.Media.Generic;

namespace EltaTo.Media.Video
{
    public class VSeries : MediaItemWithArt
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
        /// <summary>
        /// The title used for sorting.
        /// </summary>
        public string Title { get; set; }
        public string TitleDisplay { get; set; }
        public string Description { get; set; } = "";

        public VSeries(string title, string titleDisplay)
        {
            Title = title;
            TitleDisplay = titleDisplay;
        }

        public VSeries DeepClone()
        {
            return new VSeries(Title, TitleDisplay) { Guid = Guid, Description = Description, ArtMD5 = ArtMD5 };
        }
    }
}
