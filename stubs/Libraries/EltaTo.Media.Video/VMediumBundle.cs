// Stand-in for the EltaTo.Media.Video library: a medium with its programs and their series.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EltaTo.Media.Video
{
    public class VMediumBundle
    {
        public VMedium Medium { get; set; }
        public List<VProgram> Programs { get; set; } = new List<VProgram>();
        public List<VSeries> Series { get; set; } = new List<VSeries>();

        /// <summary>
        /// Makes the medium's program list the Guids of the bundle's programs.
        /// </summary>
        public void GenerateAggregate()
        {
            if (Medium != null)
            {
                Medium.Programs = Programs.Select(p => p.Guid).ToList();
            }
        }

        public int NumberOfProgramsInTheSeries(Guid seriesGuid)
        {
            return Programs.Count(p => p.Series == seriesGuid);
        }

        /// <summary>
        /// Null when the bundle holds no such series.
        /// </summary>
        public VSeries FindSeriesByGuid(Guid seriesGuid)
        {
            return Series.FirstOrDefault(s => s.Guid == seriesGuid);
        }
    }
}
