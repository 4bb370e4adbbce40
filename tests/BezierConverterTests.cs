/*
 * Checks that BezierConverter samples a cubic Bézier curve into bezierPointSet as points that lie
 * on the curve and run in order from its start to its end.
 */
namespace CadDumper.Tests
{
    using System.Linq;
    using UtilityHelpers;
    using Xunit;

    public class BezierConverterTests
    {
        [Fact]
        public void PointsLieOnTheCubicInOrderFromStartToEnd()
        {
            BezierConverter converter = new BezierConverter();
            // Read as the four control points (0,0), (0,1), (1,1) and (1,0), the first eight
            // arguments give the formulas in the comment below.
            converter.ConvertBezierIntoLineSegments(0, 0, 0, 1, 1, 1, 1, 0, 0);

            // On this curve x = 3t² - 2t³ rises from 0 to 1 and y = 3t(1 - t).
            Assert.True(converter.bezierPointSet.Count > 2);
            double lastX = 0;
            foreach (System.Windows.Point point in converter.bezierPointSet)
            {
                double low = 0, high = 1;
                // Since x rises steadily with t, sixty halvings pin down the t of each point's X
                // far more closely than the six decimal places the Y check needs.
                for (int i = 0; i < 60; i++)
                {
                    double t = (low + high) / 2;
                    if (3 * t * t - 2 * t * t * t < point.X) { low = t; } else { high = t; }
                }
                Assert.Equal(3 * low * (1 - low), point.Y, 6);
                // With lastX starting at 0 and both bounds strict, neither end point (0,0) nor
                // (1,0) may be in the set, only points strictly between them.
                Assert.True(point.X > lastX && point.X < 1);
                lastX = point.X;
            }
        }
    }
}
