using System.Collections.Generic;
using System.Linq;

namespace TCClr.Data
{
    /// <summary>
    /// The faces a guide bar can work on.
    /// </summary>
    public enum TCBarFace
    {
        Front,
        Back,
        Pile
    }

    /// <summary>
    /// Names a guide bar by its face and its index on that face.
    /// </summary>
    public struct TCBarEntry
    {
        public TCBarFace Face;
        public int Index;
    }

    /// <summary>
    /// One entry of a guide bar's threading: Count wales, threaded or not, with one yarn.
    /// </summary>
    public class TCTricotThread
    {
        public TCTricotThread(int count, int yarnIndex, bool isThreadIn)
        {
            Count = count;
            YarnIndex = yarnIndex;
            IsThreadIn = isThreadIn;
        }

        public int Count { get; }

        public int YarnIndex { get; }

        public bool IsThreadIn { get; }
    }

    /// <summary>
    /// A tricot guide bar: its chainlink, the wale it starts at and its threading.
    /// </summary>
    public class TCTricotBar
    {
        private readonly List<TCTricotThread> mThreads;

        public TCTricotBar(int chainlinkIndex, int startPoint, params TCTricotThread[] threads)
        {
            ChainlinkIndex = chainlinkIndex;
            StartPoint = startPoint;
            mThreads = new List<TCTricotThread>(threads);
        }

        public int ChainlinkIndex { get; }

        public int StartPoint { get; }

        /// <summary>
        /// The number of entries of the threading.
        /// </summary>
        public int ThreadInfoCounts
        {
            get { return mThreads.Count; }
        }

        public TCTricotThread GetThreadInfo(int index)
        {
            return mThreads[index];
        }
    }

    /// <summary>
    /// The guide bars of a project on each face, and the repeat widths of the faces.
    /// </summary>
    public class TCGuideBars
    {
        private readonly Dictionary<TCBarFace, List<object>> mBars = new Dictionary<TCBarFace, List<object>>
        {
            { TCBarFace.Front, new List<object>() },
            { TCBarFace.Back, new List<object>() },
            { TCBarFace.Pile, new List<object>() },
        };

        /// <summary>
        /// Adds a bar to a face and returns its index there.
        /// </summary>
        public int AddBar(TCBarFace face, object bar)
        {
            mBars[face].Add(bar);
            return mBars[face].Count - 1;
        }

        public int FrontBarCount
        {
            get { return mBars[TCBarFace.Front].Count; }
        }

        public int BackBarCount
        {
            get { return mBars[TCBarFace.Back].Count; }
        }

        public int PileBarCount
        {
            get { return mBars[TCBarFace.Pile].Count; }
        }

        /// <summary>
        /// Gets the bar at index on face as T, or null when it is not one.
        /// </summary>
        public T GetBarAs<T>(TCBarFace face, int index) where T : class
        {
            return mBars[face][index] as T;
        }

        /// <summary>
        /// If this is true, the repeat widths are calculated from the threading.
        /// </summary>
        public bool TricotAutoCalculate { get; set; }

        /// <summary>
        /// The repeat width of the front face, set by hand.
        /// </summary>
        public int CompleteNeedle_Front { get; set; } = 1;

        /// <summary>
        /// The repeat width of the back face, set by hand.
        /// </summary>
        public int CompleteNeedle_Back { get; set; } = 1;

        /// <summary>
        /// Calculates the full repeat of a face's threading: the least common multiple of its
        /// tricot bars' thread counts, 1 for a face with none.
        /// </summary>
        public int CalculateCompleteNeedle(TCBarFace face)
        {
            int result = 1;
            foreach (var bar in mBars[face].OfType<TCTricotBar>())
            {
                // The threading repeats after all its entries' wales.
                int threadCount = Enumerable.Range(0, bar.ThreadInfoCounts).Sum(i => bar.GetThreadInfo(i).Count);
                result = lcm(result, threadCount);
            }
            return result;
        }

        private static int gcd(int a, int b)
        {
            return b == 0 ? a : gcd(b, a % b);
        }

        private static int lcm(int a, int b)
        {
            int g = gcd(a, b);
            return g != 0 ? (a / g * b) : 0;
        }
    }
}
