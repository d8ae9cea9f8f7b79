// Stand-in for the EltaTo.AMS.ClientTools.Agent.Video.ImportEx library: the items one import carries.
using System.Collections.Generic;
using System.Linq;
using EltaTo.AMS.ClientTools.Agent.Video.Import;

namespace EltaTo.AMS.ClientTools.Agent.Video.ImportEx
{
    public class ImportJob
    {
        public List<ImportInformation> Files { get; } = new List<ImportInformation>();

        public int Count
        {
            get { return Files.Count; }
        }

        /// <summary>
        /// Bytes of all sources (files, or every file of a disc).
        /// </summary>
        public long LengthInBytes
        {
            get { return Files.Sum(f => f.SourceInfo == null ? 0 : f.SourceInfo.Length); }
        }

        public void Clear()
        {
            Files.Clear();
        }
    }
}
