/*
 * Maps event channel indices to fixed GUIDs: a static table, filled once in the type initializer,
 * is read by GetGuidForAbetChannel, which AbetFileHandling.GetGuidsForEventsInFile calls for each
 * index from zero up to the channel count minus one.
 */
using System;
using System.Collections.Generic;


// ReSharper disable once CheckNamespace
namespace LanreRex
// ReSharper restore once CheckNamespace
{
    public static class AbetGuidManager
    {
        /// <summary>
        /// Keys are the contiguous channel indices 0 through 19, each holding a constant GUID, so a
        /// channel gets the same GUID in every run.
        /// </summary>
        private static readonly Dictionary<int, Guid> AbetGuids;

        /// <summary>
        /// Runs once before the first call to GetGuidForAbetChannel, so the table is always filled
        /// when read.
        /// </summary>
        static AbetGuidManager()
        { 
            AbetGuids = new Dictionary<int, Guid>
            {
                {0, new Guid("B802A61D-2139-4DFD-8DE8-165A3566B828")},
                {1, new Guid("D55C3E5C-7007-4634-AD4D-E54AFD94580B")},
                {2, new Guid("4DCB701E-08D6-474D-B1D7-D2B2EB228B20")},
                {3, new Guid("957044BA-6CEA-43AC-BA0E-01FAE354DB70")},
                {4, new Guid("226BA210-75D8-4236-B0E7-51FDB4CDA806")},
                {5, new Guid("6A559685-2A7A-4F23-8A3E-F135EA23EF0F")},
                {6, new Guid("411D7E92-589C-46B5-8D6F-ADCFA85A4243")},
                {7, new Guid("EFE63C75-1DAB-46CD-9697-E41FC9E07EB5")},
                {8, new Guid("4501968D-3909-4431-8064-18AB3D0527A9")},
                {9, new Guid("796D9F1F-C1DE-4B6F-8C4F-4D46A1028E13")},
                {10, new Guid("E31A8074-CEBB-4F5B-87FE-5918D94DDF15")},
                {11, new Guid("A3F7143D-0BD7-4E7D-8221-04C5E2EE5AF2")},
                {12, new Guid("F06D6FE9-5195-405B-A163-B812F703ED95")},
                {13, new Guid("E7D821BC-7D0F-4CAB-9EA7-C606859BF80C")},
                {14, new Guid("428FE01D-D935-475C-BD15-19C3EC37F12F")},
                {15, new Guid("98E8D014-73CC-4B14-97E5-F0D66804A355")},
                {16, new Guid("4DB291F0-9E81-483E-A5E1-716E52F3FC82")},
                {17, new Guid("300F10F2-3390-4D13-A4DE-98888E16DECC")},
                {18, new Guid("AF597BC1-C845-4E5D-A15A-641EEC9DFD0D")},
                {19, new Guid("B245A66E-B310-414A-94DC-F6C45CC85321")}
            };
        }

        /// <summary>
        /// Gets the GUID for abet channel.
        /// </summary>
        /// <returns>The GUID for abet channel.</returns>
        /// <param name="abetBit">Abet bit.</param>
        public static Guid GetGuidForAbetChannel(int abetBit)
        {
            // The dictionary indexer throws KeyNotFoundException for an index outside 0 to 19,
            // such as channel 20 in a file with 21 marker names.
            return AbetGuids [abetBit];
        }
    }
}
