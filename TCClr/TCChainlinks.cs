using System.Collections.Generic;
using System.Linq;

namespace TCClr.Data
{
    /// <summary>
    /// The lapping of one course: the guide bar's needle positions X1 and X2 at course Y.
    /// </summary>
    public struct TCCourseLapping
    {
        public TCCourseLapping(int x1, int x2, int y)
        {
            X1 = x1;
            X2 = x2;
            Y = y;
        }

        public int X1 { get; }

        public int X2 { get; }

        public int Y { get; }

        /// <summary>
        /// True when the lapping has no overlap (X1 equals X2), drawn as a straight line.
        /// </summary>
        public bool IsLinear()
        {
            return X1 == X2;
        }

        /// <summary>
        /// True when the overlap goes from a higher needle position to a lower one.
        /// </summary>
        public bool IsClockWise()
        {
            return X1 > X2;
        }
    }

    /// <summary>
    /// A chainlink: the lappings of one repeat of courses.
    /// </summary>
    public class TCChainlink
    {
        private readonly int[] mPositions;

        /// <summary>
        /// Creates a chainlink from its needle positions, two a course: 1, 0, 1, 2 is 1-0/1-2.
        /// </summary>
        public TCChainlink(params int[] needlePositions)
        {
            mPositions = needlePositions;
        }

        /// <summary>
        /// The number of courses of one repeat.
        /// </summary>
        public int CourseCount
        {
            get { return mPositions.Length / 2; }
        }

        /// <summary>
        /// Gets the lapping of any course, negative ones included, from its place in the repeat.
        /// </summary>
        public TCCourseLapping GetLapping(int course)
        {
            int place = ((course % CourseCount) + CourseCount) % CourseCount;
            return new TCCourseLapping(mPositions[2 * place], mPositions[2 * place + 1], course);
        }

        /// <summary>
        /// The needle positions, two a course.
        /// </summary>
        internal int[] Positions
        {
            get { return mPositions; }
        }
    }

    /// <summary>
    /// The chainlinks of a project, referred to by index.
    /// </summary>
    public class TCChainlinks
    {
        private readonly List<TCChainlink> mChainlinks = new List<TCChainlink>();

        /// <summary>
        /// Adds a chainlink and returns its index.
        /// </summary>
        public int Add(TCChainlink chainlink)
        {
            mChainlinks.Add(chainlink);
            return mChainlinks.Count - 1;
        }

        public TCChainlink GetChainlink(int index)
        {
            return mChainlinks[index];
        }

        /// <summary>
        /// Gets the chainlink at index as seen from the other face, mirrored: each position x
        /// becomes the largest position of that chainlink less x.
        /// </summary>
        public TCChainlink GetInvertChainlink(int index)
        {
            var positions = mChainlinks[index].Positions;
            int largest = positions.Max();
            return new TCChainlink(positions.Select(x => largest - x).ToArray());
        }
    }
}
