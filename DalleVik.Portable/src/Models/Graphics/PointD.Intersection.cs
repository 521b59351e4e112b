/*
 * Finds where two line segments cross by solving both segments' parametric equations with cross
 * products.
 */
namespace DalleVik.Portable.Models.Graphics
{
    public partial struct PointD
    {
        /// <summary>
        /// Whether segment a1-a2 meets segment b1-b2 (ends included); intersection is where. Parallel
        /// segments count as not meeting.
        /// </summary>
        public static bool TryFindIntersection(PointD a1, PointD a2, PointD b1, PointD b2, out PointD intersection)
        {
            intersection = new PointD();
            double rx = a2.X - a1.X, ry = a2.Y - a1.Y, sx = b2.X - b1.X, sy = b2.Y - b1.Y;
            // This is the cross product of the two direction vectors, and zero means they are
            // parallel, so collinear overlapping segments also return false.
            var denominator = rx * sy - ry * sx;
            if (denominator == 0)
            {
                return false;
            }

            double qx = b1.X - a1.X, qy = b1.Y - a1.Y;
            var t = (qx * sy - qy * sx) / denominator;
            var u = (qx * ry - qy * rx) / denominator;
            // For a (0,0)-(2,2) and b (0,2)-(2,0), the denominator is -8 and t = u = 0.5, which
            // gives (1,1).
            if (t < 0 || t > 1 || u < 0 || u > 1)
            {
                return false;
            }

            intersection = new PointD(a1.X + t * rx, a1.Y + t * ry);
            return true;
        }
    }
}
