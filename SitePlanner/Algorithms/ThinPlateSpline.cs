/*
 * Fits a two-dimensional thin plate spline that carries each reference point onto its paired
 * target point, then evaluates that warp anywhere. The constructor builds a (k+3)×(k+3) system of
 * pairwise kernel values bordered by the affine terms 1, x, y, LU-factorises it and solves both
 * output coordinates at once into Wa. Interpolate combines Wa with the stored reference positions.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SitePlanner.Algorithms
{
    public class ThinPlateSpline
    {
        Matrix<double> Wa;

        List<Point> refPositions;

        private const int PosDim = 2; // position dimension
        private const int ValDim = 2;

        public ThinPlateSpline(List<(Point, Point)> controlPoints)
        {
            // The three affine terms need at least three points; with fewer the system is always
            // singular.
            if (controlPoints.Count < 3)
            {
                throw new InvalidControlPointsException("Too few control points provided");
            }

            refPositions = controlPoints.Select(x => x.Item1).ToList();
            var valPositions = controlPoints.Select(x => x.Item2).ToList();

            int k = refPositions.Count;

            int n = k + PosDim + 1;

            var A = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.Create(n,n,0);

            //set up the rank n matrix A
            for (int i = 0; i < k; ++i)
            {
                // After the inner loop j equals k, so columns k, k+1 and k+2 get 1, x and y; for
                // k=3 this gives a 6×6 matrix with a zero diagonal and a zero lower-right 3×3
                // block.
                int j = i + 1;
                for(; j < k; ++j)
                {
                    A[i, j] = A[j, i] = radialBasis(refPositions[i], refPositions[j]);
                }
                A[j, i] = A[i, j] = 1;
                ++j;
                A[j, i] = A[i, j] = refPositions[i].X;
                ++j;
                A[j, i] = A[i, j] = refPositions[i].Y;
            }

            LU<double> dec = A.LU();

            // Duplicate or collinear reference points make the matrix singular.
            if(dec.Determinant == 0)
            {
                throw new InvalidControlPointsException("Cannot solve linear system, control points might be too close or linearly dependent");
            }

            // The last three rows stay zero, which forces the kernel weights to sum to zero and
            // carry no linear moment.
            var b = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.Create(n, ValDim, 0);

            //Filling in values in the vector b
            for (int i = 0; i < k; ++i)
            {
                b[i, 0] = valPositions[i].X;
                b[i, 1] = valPositions[i].Y;
            }

            this.Wa = dec.Solve(b);
        }

        public Point Interpolate(Point position)
        {
            Point result = new Point(0, 0);
            int j = 0;
            // Rows 0 to k-1 of Wa are kernel weights; the loop leaves j at k, the constant row.
            for (; j < Wa.RowCount - (PosDim+1); ++j)
            {
                var distance = radialBasis(refPositions[j], position);
                result += distance * new Vector(Wa[j, 0], Wa[j,1]);
            }
            //add the constant part of the transformation
            result += new Vector(Wa[j, 0], Wa[j, 1]);
            j++;
            result += new Vector(Wa[j, 0], Wa[j, 1]) * position.X;
            j++;
            result += new Vector(Wa[j, 0], Wa[j, 1]) * position.Y;
            return result;
        }

        /// <summary>
        /// Computes r²·ln r; below 1 it uses ln(r^r), so r=0 gives 0 through Pow(0,0)=1 instead of
        /// NaN, and r=0.5 gives about -0.173.
        /// </summary>
        private double radialBasis(double r)
        {
            if(r < 1)
            {
                return r * Math.Log(Math.Pow(r, r));
            }
            else
            {
                return r * r * Math.Log(r);
            }
        }

        private double radialBasis(Point v1, Point v2)
        {
            return radialBasis((v1 - v2).Length);
        }
    }
}
