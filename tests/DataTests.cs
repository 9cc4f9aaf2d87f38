/*
 * Checks three rules of the data model: course wrapping in chainlinks, mirroring of an inverted
 * chainlink and the repeat width computed from threading.
 */
using TCClr.Data;
using Xunit;

namespace TexTricotControls.Tests
{
    /// <summary>
    /// The rules of the data model that the panel's drawing rests on.
    /// </summary>
    public class DataTests
    {
        [Fact]
        public void AnyCourseGivesTheLappingOfItsPlaceInTheRepeat()
        {
            // Three courses: 1-0, 1-2 and 2-3.
            var chainlink = new TCChainlink(1, 0, 1, 2, 2, 3);

            // For -2 the place is ((-2 % 3) + 3) % 3 = 1; for 7 it is 7 % 3 = 1. Both give 1-2,
            // and Y keeps the course asked for.
            var below = chainlink.GetLapping(-2);
            var above = chainlink.GetLapping(7);

            Assert.Equal(new TCCourseLapping(1, 2, -2), below);
            Assert.Equal(new TCCourseLapping(1, 2, 7), above);
        }

        [Fact]
        public void TheInvertedChainlinkMirrorsEachPositionAcrossItsLargest()
        {
            var chainlinks = new TCChainlinks();
            chainlinks.Add(new TCChainlink(1, 0, 2, 3));

            // The largest position is 3, so 1, 0, 2, 3 becomes 2, 3, 1, 0.
            var inverted = chainlinks.GetInvertChainlink(0);

            Assert.Equal(new TCCourseLapping(2, 3, 0), inverted.GetLapping(0));
            Assert.Equal(new TCCourseLapping(1, 0, 1), inverted.GetLapping(1));
            // The stored chainlink keeps 1-0, since the inverted one is built on a new array.
            Assert.Equal(new TCCourseLapping(1, 0, 0), chainlinks.GetChainlink(0).GetLapping(0));
        }

        [Fact]
        public void TheCompleteNeedleIsTheLcmOfTheFacesTricotThreadings()
        {
            var bars = new TCGuideBars();
            // Thread counts 1 + 3 = 4 and 6 give lcm 12; the string bar is skipped by OfType, and
            // the Pile face with no bars gives 1.
            bars.AddBar(TCBarFace.Front, new TCTricotBar(0, 0, new TCTricotThread(1, 0, true), new TCTricotThread(3, 0, false)));
            bars.AddBar(TCBarFace.Front, new TCTricotBar(0, 0, new TCTricotThread(6, 0, true)));
            bars.AddBar(TCBarFace.Front, "not a tricot bar");
            bars.AddBar(TCBarFace.Back, new TCTricotBar(0, 0, new TCTricotThread(5, 0, true)));

            Assert.Equal(12, bars.CalculateCompleteNeedle(TCBarFace.Front));
            Assert.Equal(5, bars.CalculateCompleteNeedle(TCBarFace.Back));
            Assert.Equal(1, bars.CalculateCompleteNeedle(TCBarFace.Pile));
            Assert.Null(bars.GetBarAs<TCTricotBar>(TCBarFace.Front, 2));
        }
    }
}
