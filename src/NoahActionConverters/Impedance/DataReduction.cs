using System;
using System.Collections.Generic;
using System.Linq;

namespace NoahActionConverters.Impedance
{
    /// <summary>
    /// One point of an admittance curve: the pressure, the conductance G and the susceptance B, and
    /// its place in the curve.
    /// </summary>
    internal class Point
    {
        public Point(double presssure, double g, double b, int index)
        {
            Presssure = presssure;
            G = g;
            B = b;
            Index = index;
        }

        public double Presssure { get; }

        public double G { get; }

        public double B { get; }

        public int Index { get; }
    }

    internal static class DataReduction
    {
        /// <summary>
        /// Douglas-Peucker reduction to at most maximumNumberOfPoints points: the first and last
        /// points are kept, then the point farthest from the line through its kept neighbours is
        /// added, until the limit is reached or every point is kept. The order stays as it was.
        /// </summary>
        public static List<Point> DpReductionVariant(List<Point> points, int maximumNumberOfPoints)
        {
            if (points.Count <= maximumNumberOfPoints || points.Count < 3)
            {
                return points.ToList();
            }

            var kept = new List<int> { 0, points.Count - 1 };
            while (kept.Count < maximumNumberOfPoints)
            {
                var farthest = -1;
                var farthestDistance = -1d;
                for (var k = 0; k < kept.Count - 1; k++)
                {
                    for (var i = kept[k] + 1; i < kept[k + 1]; i++)
                    {
                        var distance = Distance(points[i], points[kept[k]], points[kept[k + 1]]);
                        if (distance > farthestDistance)
                        {
                            farthestDistance = distance;
                            farthest = i;
                        }
                    }
                }
                if (farthest < 0)
                {
                    break;
                }
                kept.Insert(kept.FindIndex(i => i > farthest), farthest);
            }
            return kept.Select(i => points[i]).ToList();
        }

        private static double Distance(Point point, Point start, Point end)
        {
            var dx = end.Presssure - start.Presssure;
            var dy = end.G - start.G;
            var length = Math.Sqrt(dx * dx + dy * dy);
            if (length == 0)
            {
                var px = point.Presssure - start.Presssure;
                var py = point.G - start.G;
                return Math.Sqrt(px * px + py * py);
            }
            return Math.Abs(dy * (point.Presssure - start.Presssure) - dx * (point.G - start.G)) / length;
        }
    }
}
