/*
 * Static maths helpers: a fixed-tolerance float comparison, a counting seed source, a matrix that
 * turns one direction into another, and 2D angle measures. createVectorToVectorMatrix writes a
 * static scratch vector, so every call shares it.
 */
using System;
using Microsoft.Xna.Framework;

namespace TeltaNex.Util
{
    public class Math
    {
        #region Private Members

        private static float sMinFloat = (float)0.000001;

        private static int sRandSeed = 1;

        private static Vector3 sTempLeft = new Vector3();

        #endregion

        #region Public Static Functions/Properties

        public static float MinFloat
        {
            get
            {
                return (sMinFloat);
            }
        }

        /// <summary>
        /// Uses an absolute tolerance of 0.000001: 1.0 and 1.0000005 compare equal, and the
        /// tolerance does not grow with the size of the values.
        /// </summary>
        public static bool approxEquals(float aLHS, float aRHS)
        {
            double theDif = aLHS-aRHS;
            theDif = System.Math.Abs(theDif);
            if (theDif > MinFloat)
            {
                return (false);
            }
            return (true);
        }

        public static int getNextRandSeed()
        {
            // Post-increment: the first call returns 1, the next 2.
            return (sRandSeed++);
        }

        public static void createVectorToVectorMatrix(Vector3 aFrom, Vector3 aTo, ref Matrix aMatrix)
        {
            aMatrix = Matrix.Identity;
            Vector3 rotAxis = Vector3.Cross(aFrom, aTo);
            // The dot product is the cosine of the angle only when both inputs are unit length.
            float cosRotAngle = Vector3.Dot(aFrom, aTo);

            if (cosRotAngle > (1 - sMinFloat))
            {
                aMatrix = Matrix.Identity;
                return;
            }
            else if (cosRotAngle < (-1 + sMinFloat))
            {
                // Opposite vectors give no cross-product axis, so a perpendicular is built
                // instead: (0, z, -y), or (-z, 0, x) when the first is near zero.
                sTempLeft.X = 0;
                sTempLeft.Y = aFrom.Z;
                sTempLeft.Z = -aFrom.Y;

                float tempLenSquared = Vector3.Dot(sTempLeft, sTempLeft);
                if (tempLenSquared < sMinFloat)
                {
                    sTempLeft.X = -aFrom.Z;
                    sTempLeft.Y = 0;
                    sTempLeft.Z = aFrom.X;
                    tempLenSquared = Vector3.Dot(sTempLeft, sTempLeft);
                }
                float tempLen = (float)System.Math.Sqrt(tempLenSquared);
                if (tempLen == 0)
                {
                    throw (new System.Exception("Unsolvable."));
                }
                float tempLenInv = 1 / tempLen;
                sTempLeft = sTempLeft*tempLenInv;

                // Left, up and aFrom form a basis; the matrix keeps the up component and negates
                // the other two. Example: aFrom (1,0,0) takes the fallback, giving left (0,0,1)
                // and up (0,1,0). The result is diagonal (-1, 1, -1), a half turn about Y that
                // sends aFrom to its opposite.
                Vector3 tempUp = Vector3.Cross(sTempLeft, aFrom);
                float m11a = -aFrom.X * aFrom.X;
                float m22a = -aFrom.Y * aFrom.Y;
                float m33a = -aFrom.Z * aFrom.Z;
                float m12a = -aFrom.X * aFrom.Y;
                float m13a = -aFrom.X * aFrom.Z;
                float m23a = -aFrom.Y * aFrom.Z;

                float m11b = tempUp.X * tempUp.X;
                float m22b = tempUp.Y * tempUp.Y;
                float m33b = tempUp.Z * tempUp.Z;
                float m12b = tempUp.X * tempUp.Y;
                float m13b = tempUp.X * tempUp.Z;
                float m23b = tempUp.Y * tempUp.Z;

                float m11c = -sTempLeft.X * sTempLeft.X;
                float m22c = -sTempLeft.Y * sTempLeft.Y;
                float m33c = -sTempLeft.Z * sTempLeft.Z;
                float m12c = -sTempLeft.X * sTempLeft.Y;
                float m13c = -sTempLeft.X * sTempLeft.Z;
                float m23c = -sTempLeft.Y * sTempLeft.Z;
                
                aMatrix.M11 = m11a + m11b + m11c;
                aMatrix.M12 = m12a + m12b + m12c;
                aMatrix.M13 = m13a + m13b + m13c;
                aMatrix.M21 = aMatrix.M12;
                aMatrix.M22 = m22a + m22b + m22c;
                aMatrix.M23 = m23a + m23b + m23c;
                aMatrix.M31 = aMatrix.M13;
                aMatrix.M32 = aMatrix.M23;
                aMatrix.M33 = m33a + m33b + m33c;

                return;
            }
            else
            {
                // Zero only when the cross product is zero, which in this branch means a
                // zero-length input; for example, aFrom (0,0,0) gives cosine 0 and lands here.
                float rotAngleDenom = Vector3.Dot(rotAxis, rotAxis);
                if (rotAngleDenom == 0)
                {
                    throw (new System.Exception("Unsolvable."));
                }
                // Rotates about the unnormalised cross-product axis. For unit inputs its squared
                // length is 1 - cos², so this scalar equals 1 / (1 + cos), and the off-diagonal
                // axis terms already carry the sine. The fourth row and column stay as set by
                // Matrix.Identity.
                float rotAngleScalar = (1 - cosRotAngle) / (rotAngleDenom);
                aMatrix.M11 = cosRotAngle + rotAngleScalar * rotAxis.X * rotAxis.X;
                aMatrix.M12 = rotAngleScalar * rotAxis.X * rotAxis.Y - rotAxis.Z;
                aMatrix.M13 = rotAngleScalar * rotAxis.X * rotAxis.Z + rotAxis.Y;
                aMatrix.M21 = rotAngleScalar * rotAxis.X * rotAxis.Y + rotAxis.Z;
                aMatrix.M22 = cosRotAngle + rotAngleScalar * rotAxis.Y * rotAxis.Y;
                aMatrix.M23 = rotAngleScalar * rotAxis.Y * rotAxis.Z - rotAxis.X;
                aMatrix.M31 = rotAngleScalar * rotAxis.X * rotAxis.Z - rotAxis.Y;
                aMatrix.M32 = rotAngleScalar * rotAxis.Y * rotAxis.Z + rotAxis.X;
                aMatrix.M33 = cosRotAngle + rotAngleScalar * rotAxis.Z * rotAxis.Z;
                return;
            }
        }

        public static double angleBetweenVectors(Vector2 aVec1, Vector2 aVec2)
        {
            if ((aVec1.Length() == 0) ||
                (aVec2.Length() == 0))
            {
                return (0);
            }
            aVec1.Normalize();
            aVec2.Normalize();
            // Rounding can take the dot of two unit vectors just past 1 or -1, outside Acos's range.
            float theDot = MathHelper.Clamp(Vector2.Dot(aVec1, aVec2), -1.0f, 1.0f);
            // The result lies from 0 to π and has no sign, so it does not show which side the
            // second vector is on.
            return (System.Math.Acos(theDot));
        }

        public static double angleFromUp(Vector2 aVec)
        {
            double pos = angleBetweenVectors(Vector2.UnitY, aVec);
            // Vectors with negative X map to 2π minus the angle, so the result runs from 0 to 2π,
            // starting at up and turning toward +X first: (1,0) gives π/2 and (-1,0) gives 3π/2.
            if (aVec.X < 0)
            {
                return ( (System.Math.PI) - pos + (System.Math.PI) );
            }
            return (pos);
        }


        #endregion
    }
}
