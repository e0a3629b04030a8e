/*
 * Checks the helper types against worked values: a countdown, inclusive int and float ranges,
 * rectangle and angle helpers, colour, name and string helpers, and text placement by anchor. Only
 * the text test needs a TestHost, because drawing text writes to the engine's output.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Helper;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of the support classes that the games rest on.
    /// </summary>
    public class SupportTests
    {
        [Fact]
        public void CountdownRunsOutStaysOutAndResets()
        {
            Countdown countdown = new Countdown(2);
            Assert.False(countdown.Update(0.5f));
            // Half a second of a two-second countdown gives a Percent of 0.25, the elapsed
            // fraction.
            Assert.Equal(0.25f, countdown.Percent, 3);
            // An overshoot clamps TimeLeft at zero, and later updates keep returning true until a
            // reset.
            Assert.True(countdown.Update(2));
            Assert.Equal(0, countdown.TimeLeft);
            Assert.True(countdown.Update(0.1f));

            countdown.Reset();
            Assert.Equal(2, countdown.TimeLeft);
            // Reset with a value sets a new duration: one second of four gives 0.25.
            countdown.Reset(4);
            countdown.Update(1);
            Assert.Equal(0.25f, countdown.Percent, 3);
        }

        [Fact]
        public void RangesIncludeBothEnds()
        {
            BetweenInt range = new BetweenInt { From = 3, To = 5 };
            Assert.Equal("3-5", range.GetRangeOrSingleString());
            Assert.Equal(4, range.LerpRoundToInt(0.5f));
            Assert.Equal(0.5f, range.InverseLerp(4));
            // Seeding fixes the 200 draws, so seeing 5 shows that Random includes To.
            UnityEngine.Random.seed = 7;
            bool sawTop = false;
            for (int i = 0; i < 200; i++)
            {
                int value = range.Random;
                Assert.InRange(value, 3, 5);
                sawTop |= value == 5;
            }
            Assert.True(sawTop);
            range.To = 3;
            Assert.Equal("3", range.GetRangeOrSingleString());

            BetweenFloat half = new BetweenFloat(0, 0.5f);
            Assert.True(half.Contains(0.5f));
            Assert.False(half.Contains(0.51f));
            Assert.Equal(0.25f, half.Lerp(0.5f));
        }

        [Fact]
        public void RectAndAngleHelpers()
        {
            Rect rect = new Rect(-2, -1, 4, 2);
            // The last argument is a margin. A positive margin shrinks the right edge to 1.75, so
            // 1.5 is inside and 1.9 is not. A negative margin grows it to 2.25, so 2.1 is inside.
            Assert.True(rect.Contains(new Vector2(1.5f, 0), 0.25f));
            Assert.False(rect.Contains(new Vector2(1.9f, 0), 0.25f));
            Assert.True(rect.Contains(new Vector2(2.1f, 0), -0.25f));
            // (5, -3) is clamped to the nearest corner, (2, -1).
            Assert.Equal(new Vector2(2, -1), UnityHelper.GetClosestPoint(rect, new Vector2(5, -3)));
            // A margin of 0.5 clamps x to 1.5 and y to 0.5 and leaves z as it is.
            Assert.Equal(new Vector3(1.5f, 0.5f, 7), rect.Clamp3(new Vector3(5, 3, 7), 0.5f));
            Assert.Equal(2, rect.GetBorderProximity(0.5f, new Vector2(1, 0), new Vector2(1, 0)), 3);
            Assert.Equal(1, rect.GetBorderProximity(0.5f, new Vector2(1, 0.5f)), 3);

            Assert.Equal(90, new Vector2(0, 2).GetAngleDeg(), 3);
            // (-1, -1) points into the lower left, so the angle is -135 and not 225.
            Assert.Equal(-135, new Vector2(-1, -1).GetAngleDeg(), 3);
            Assert.Equal(0.5f, Color.red.ChangeAlpha(0.5f).a);
            // Every trailing "(Clone)" is removed, not just one.
            Assert.Equal("Laser", "Laser(Clone)(Clone)".GetNameWithoutClone());
            Assert.Equal("\"a\";\"b\"", new[] { "a", "b" }.ToOneLineString(";", "\""));
        }

        [Fact]
        public void TextIsPlacedByItsAnchor()
        {
            using (TestHost host = new TestHost(3403))
            {
                new Font().SetFont(0.05f);
                // A size of 0.05 works out to 54 pixels here. The line height is 1.2 times that,
                // 64.8, and the lower-right anchor puts the rectangle's far corner at the given
                // point.
                Rect rect = UnityHelper.ShowText("Score", new Vector2(1920, 1080), UnityHelper.AnchorLowerRight);
                Assert.Equal(1920, rect.xMax, 2);
                Assert.Equal(1080, rect.yMax, 2);
                Assert.Equal(54 * 1.2f, rect.height, 2);
                Assert.Contains("gui: Score", host.Output);
            }
        }
    }
}
