/*
 * Fixed-point geometry helpers. FixedHelper converts between doubles and two integer formats: one
 * scaled by 65536 (called ASFixed here) and one scaled by 10000 (called Fixed). FixedRect holds
 * four integer edges, with Top above Bottom and Left to the left of Right. Two rectangles are
 * found to meet by testing each edge of one, as a line segment, against the other, optionally
 * inflated. IsIncluded builds on this test to accept a rectangle that lies inside another, or that
 * overlaps it by a given share.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using Newtonsoft.Json;
using System;

namespace VELTATIA.TRS.Common.PDF.Logic
{
    public class FixedHelper
    {
        protected const double fixedOne = 65536D;

        /// <summary>
        /// Rounds to the nearest 1/65536, so 1.5 gives 98304.
        /// </summary>
        public static int DoubleToASFixed(double value)
        {
            return (int)Math.Round(value * fixedOne);
        }

        public static double ASFixedToDouble(int value)
        {
            return (value / fixedOne);
        }

        public static double FixedToDouble(double value)
        {
            return (value / 10000.0);
        }

        /// <summary>
        /// Scales to 1/10000 with rounding, so 1.23456 gives 12346.
        /// </summary>
        public static int DoubleToFixed(double value)
        {
            // A value whose truncation is int.MinValue or int.MaxValue is returned as that extreme
            // without scaling, instead of being multiplied by 10000.
            if ((int)value == Int32.MinValue || (int)value == Int32.MaxValue) return (int)value;
            else return ((int)(Math.Round(value * 10000.0)));
        }

        /// <summary>
        /// The conversion goes through a double, so 10000 (1.0) becomes 65536.
        /// </summary>
        public static int FixedToASFixed(int value)
        {
            return DoubleToASFixed(FixedToDouble(value));
        }

        /// <summary>
        /// Precision is lost on the way back: 65536 becomes 10000, but ASFixed values from 1 to 3
        /// become 0.
        /// </summary>
        public static int ASFixedToFixed(int value)
        {
            return DoubleToFixed(ASFixedToDouble(value));
        }
    }

    public class FixedRect
    {
        public FixedRect()
            : this(0)
        {

        }

        public FixedRect(int initValue)
            : this(initValue, initValue, initValue, initValue)
        {

        }

        public FixedRect(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public FixedRect(Rect rect)
        {
            this.Left = rect.left;
            this.Top = rect.top;
            this.Right = rect.right;
            this.Bottom = rect.bottom;
        }

        [JsonConverter(typeof(JsonConverterFixed))]
        public int Left { get; set; }
        [JsonConverter(typeof(JsonConverterFixed))]
        public int Top { get; set; }
        [JsonConverter(typeof(JsonConverterFixed))]
        public int Right { get; set; }
        [JsonConverter(typeof(JsonConverterFixed))]
        public int Bottom { get; set; }

        /// <summary>
        /// Builds a new rectangle with each edge converted from the 1/10000 scale to the 1/65536
        /// scale; null gives null.
        /// </summary>
        public static FixedRect AfcFixedToASFixed(FixedRect rect)
        {
            if (rect == null) return null;

            return new FixedRect()
            {
                Left = FixedHelper.FixedToASFixed(rect.Left),
                Right = FixedHelper.FixedToASFixed(rect.Right),
                Top = FixedHelper.FixedToASFixed(rect.Top),
                Bottom = FixedHelper.FixedToASFixed(rect.Bottom)
            };
        }

        /// <summary>
        /// Returns true when rect1 lies inside rect2 widened by 5000 units on every side. Failing
        /// that, it returns true when the overlap covers at least nPercent of rect1's width and at
        /// least nPercent of its height. An nPercent above 100 is treated as 100, and then only the
        /// widened containment is accepted.
        /// </summary>
        public static bool IsIncluded(FixedRect rect1, FixedRect rect2, int nPercent)
        {
            int nIY = 5000;

            if (((rect2.Left - nIY) <= rect1.Left) && (rect1.Right <= (rect2.Right + nIY)))
            {
                if (((rect2.Bottom - nIY) <= rect1.Bottom) && (rect1.Top <= (rect2.Top + nIY)))
                {
                    //Y축이 inside

                    return true;
                }
            }

            nPercent = Math.Min(100, nPercent);

            if (nPercent == 100)
            {
                return false;
            }

            FixedRect rcIntersectRect = new FixedRect(0, 0, 0, 0);

            bool b = GetIntersection(rect1, rect2, ref rcIntersectRect);

            if (b == false)
            {
                return false;
            }

            // Example: rect1 spans 0 to 100000 both across and up, and rect2 spans 40000 to 200000
            // across at the same height. The overlap is 60000 wide and 100000 high, giving 60 and
            // 100 percent, so an nPercent of 50 passes and 70 fails.
            double dbLeftToPoint = rcIntersectRect.Right - rcIntersectRect.Left;
            double dbHeightToPoint = rcIntersectRect.Top - rcIntersectRect.Bottom;

            double dbLeftToAnnot = rect1.Right - rect1.Left;
            double dbHeightToAnnot = rect1.Top - rect1.Bottom;

            int nPercentInCol = (int)((dbLeftToPoint / dbLeftToAnnot) * 100);
            int nPercentInRow = (int)((dbHeightToPoint / dbHeightToAnnot) * 100);

            if (nPercentInCol >= nPercent)
            {
                if (nPercentInRow >= nPercent)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires a positive width and a positive height, so a flat or flipped rectangle is
        /// invalid.
        /// </summary>
        public bool IsValid()
        {
            if (Top <= Bottom) return false;
            if (Left >= Right) return false;
            return true;
        }

        /// <summary>
        /// Fills result only when the rectangles meet; otherwise result is left as it was passed
        /// in.
        /// </summary>
        private static bool GetIntersection(FixedRect r1, FixedRect r2, ref FixedRect result)
        {
            if (PDRectIntersect(r1, r2) == false)
            {
                return false;
            }

            result.Left = Math.Max(r1.Left, r2.Left);
            result.Right = Math.Min(r1.Right, r2.Right);
            result.Bottom = Math.Max(r1.Bottom, r2.Bottom);
            result.Top = Math.Min(r1.Top, r2.Top);

            return true;
        }

        public static bool PDRectIntersect(FixedRect rc1, FixedRect rc2)
        {
            return PDRectIntersectFudge(rc1, rc2, 0, 0, 0, 0);
        }

        /// <summary>
        /// Inflates copies, so rc1 and rc2 stay unchanged. It then checks each edge of one original
        /// rectangle against the inflated other, both ways round. This also catches one rectangle
        /// lying wholly inside the other, and two rectangles crossing in a plus shape where no
        /// corner lies inside.
        /// </summary>
        public static bool PDRectIntersectFudge(FixedRect rc1, FixedRect rc2, double leftTolerance, double topTolerance, double rightTolerance, double bottomTolerance)
        {
            FixedRect rc1Temp = new FixedRect(rc1.Left, rc1.Top, rc1.Right, rc1.Bottom);
            FixedRect rc2Temp = new FixedRect(rc2.Left, rc2.Top, rc2.Right, rc2.Bottom);

            // Inflation keeps the edges in their own units and rounds each inflated edge to the
            // nearest whole step.
            PDRectInflate(rc1Temp, leftTolerance, topTolerance, rightTolerance, bottomTolerance);
            PDRectInflate(rc2Temp, leftTolerance, topTolerance, rightTolerance, bottomTolerance);

            if (PDRectIntersectVertLine(rc1Temp, rc2.Left, rc2.Top, rc2.Bottom))
                return true;

            if (PDRectIntersectVertLine(rc1Temp, rc2.Right, rc2.Top, rc2.Bottom))
                return true;

            if (PDRectIntersectHorizLine(rc1Temp, rc2.Left, rc2.Right, rc2.Top))
                return true;

            if (PDRectIntersectHorizLine(rc1Temp, rc2.Left, rc2.Right, rc2.Bottom))
                return true;

            if (PDRectIntersectVertLine(rc2Temp, rc1.Left, rc1.Top, rc1.Bottom))
                return true;

            if (PDRectIntersectVertLine(rc2Temp, rc1.Right, rc1.Top, rc1.Bottom))
                return true;

            if (PDRectIntersectHorizLine(rc2Temp, rc1.Left, rc1.Right, rc1.Top))
                return true;

            if (PDRectIntersectHorizLine(rc2Temp, rc1.Left, rc1.Right, rc1.Bottom))
                return true;

            return false;
        }

        /// <summary>
        /// Tests the horizontal segment from x1 to x2 at height y1. y1 must lie strictly between
        /// Bottom and Top, and the segment must not lie wholly left or wholly right of the
        /// rectangle, so the test works whichever end is larger.
        /// </summary>
        public static bool PDRectIntersectHorizLine(FixedRect rc1, double x1, double x2, double y1)
        {
            if (y1 >= rc1.Top)
            {
                return false;
            }

            if (y1 <= rc1.Bottom)
            {
                return false;
            }

            if ((x1 < rc1.Left) && (x2 < rc1.Left))
            {
                return false;
            }

            if ((x1 > rc1.Right) && (x2 > rc1.Right))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tests the vertical segment at x1 from y1 to y2. x1 may touch Left or Right, but a
        /// segment lying wholly at or above Top, or wholly at or below Bottom, does not count.
        /// </summary>
        public static bool PDRectIntersectVertLine(FixedRect rc1, double x1, double y1, double y2)
        {
            if (x1 < rc1.Left)
            {
                return false;
            }

            if (x1 > rc1.Right)
            {
                return false;
            }

            if ((y1 >= rc1.Top) && (y2 >= rc1.Top))
            {
                return false;
            }

            if ((y1 <= rc1.Bottom) && (y2 <= rc1.Bottom))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Changes rc in place; positive tolerances push each edge outward, because Top is raised
        /// and Bottom lowered.
        /// </summary>
        public static void PDRectInflate(FixedRect rc, double leftTolerance, double topTolerance, double rightTolerance, double bottomTolerance)
        {
            rc.Left = (int)Math.Round(rc.Left - leftTolerance);
            rc.Top = (int)Math.Round(rc.Top + topTolerance);
            rc.Right = (int)Math.Round(rc.Right + rightTolerance);
            rc.Bottom = (int)Math.Round(rc.Bottom - bottomTolerance);
        }
    }
}
