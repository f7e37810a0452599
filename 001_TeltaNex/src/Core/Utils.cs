/*
 * Static helpers shared across the engine. They read and write XML attributes for vectors,
 * quaternions and colours, parsing floats with the invariant culture. They draw text and a
 * frame-rate readout through the global sprite batch. They also pick with the mouse: mousePick
 * turns the cursor into a viewport position, rayFromScreenPos unprojects it into a world ray, and
 * RayIntersectsModel tests that ray against a bounding sphere and then each stored triangle
 * through rayIntersectsTriangle. Static scratch fields (ray endpoints, cursor ray, mouse position)
 * and the FPS counters are shared by every caller. The read overloads take attributes by position
 * from wherever the reader currently sits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;

using TeltaNex.Core;

using System.Xml;
using System.Security.Cryptography;

using System.Globalization;
using TeltaNex.Util;

using TeltaNex.Entities;

namespace TeltaNex.Core
{
    public class Utils
    {
        // safe method for reading float from Xml file - invariant culture.
        public static float SAFE_READ_FLOAT(string aValue)
        {
            // The invariant culture makes "1.5" read as one and a half whatever the machine's
            // locale, where a comma-decimal culture would misread or reject it; null or malformed
            // text makes float.Parse throw.
            return float.Parse(aValue, System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Takes X and Y from the current element's first two attributes by position, not by name,
        /// so the file's attribute order must match.
        /// </summary>
        public static void read(XmlTextReader aReader, ref Vector2 aVector)
        {
            aReader.MoveToFirstAttribute();
            aVector.X = SAFE_READ_FLOAT(aReader.Value);
            aReader.MoveToNextAttribute();
            aVector.Y = SAFE_READ_FLOAT(aReader.Value);

        }
        /// <summary>
        /// Same positional reading as the Vector2 overload, filling X, Y and Z from the first three
        /// attributes.
        /// </summary>
        public static void read(XmlTextReader aReader, ref Vector3 aVector)
        {
            aReader.MoveToFirstAttribute();
            aVector.X = SAFE_READ_FLOAT(aReader.Value);
            aReader.MoveToNextAttribute();
            aVector.Y = SAFE_READ_FLOAT(aReader.Value);
            aReader.MoveToNextAttribute();
            aVector.Z = SAFE_READ_FLOAT(aReader.Value);
        }
        /// <summary>
        /// Fills X, Y, Z, W from the first four attributes in order; the quaternion is not
        /// normalised here.
        /// </summary>
        public static void read(XmlTextReader aReader, ref Quaternion aQuat)
        {
            aReader.MoveToFirstAttribute();
            aQuat.X = SAFE_READ_FLOAT(aReader.Value);
            aReader.MoveToNextAttribute();
            aQuat.Y = SAFE_READ_FLOAT(aReader.Value);
            aReader.MoveToNextAttribute();
            aQuat.Z = SAFE_READ_FLOAT(aReader.Value);
            aReader.MoveToNextAttribute();
            aQuat.W = SAFE_READ_FLOAT(aReader.Value);
        }

        /// <summary>
        /// Writes the channels as four attributes in R, G, B, A order, the same order read(…, ref
        /// Color) consumes them.
        /// </summary>
        public static void write(XmlTextWriter aWriter, Color aCol)
        {
            Xml.writeAttribute("Colour_Red", aCol.R, aWriter);
            Xml.writeAttribute("Colour_Green", aCol.G, aWriter);
            Xml.writeAttribute("Colour_Blue", aCol.B, aWriter);
            Xml.writeAttribute("Colour_Alpha", aCol.A, aWriter);
        }

        /// <summary>
        /// The prefix lets one element hold several colours, e.g. prefix "Back" gives
        /// "BackColour_Red" and so on.
        /// </summary>
        public static void write(XmlTextWriter aWriter, Color aCol, String aPrefix)
        {
            Xml.writeAttribute(aPrefix+"Colour_Red", aCol.R, aWriter);
            Xml.writeAttribute(aPrefix+"Colour_Green", aCol.G, aWriter);
            Xml.writeAttribute(aPrefix+"Colour_Blue", aCol.B, aWriter);
            Xml.writeAttribute(aPrefix+"Colour_Alpha", aCol.A, aWriter);
        }

        /// <summary>
        /// Unlike the vector readers this starts with MoveToNextAttribute, so it takes the four
        /// attributes after the reader's current position. On the element itself that means the
        /// first four; after an earlier attribute it skips past it. In the default unchecked
        /// context the byte casts wrap, so 256 becomes 0 rather than 255.
        /// </summary>
        public static void read(XmlTextReader aReader, ref Color aCol)
        {
            aReader.MoveToNextAttribute();
            int r = int.Parse(aReader.Value);
            aReader.MoveToNextAttribute();
            int g = int.Parse(aReader.Value);
            aReader.MoveToNextAttribute();
            int b = int.Parse(aReader.Value);
            aReader.MoveToNextAttribute();
            int a = int.Parse(aReader.Value);
            aCol = new Color((byte)r, (byte)g, (byte)b, (byte)a);
        }

        /// <summary>
        /// Returns the difference of the two polar angles in radians without wrapping, so the
        /// result lies between -2π and 2π. For example, V1=(0,1) at π/2 and V2=(1,0) at 0 give π/2,
        /// but vectors just either side of the negative x axis give nearly ±2π rather than nearly
        /// 0.
        /// </summary>
        public static double angleBetween(Vector2 aV1, Vector2 aV2)
        {
            return System.Math.Atan2(aV1.Y, aV1.X) - System.Math.Atan2(aV2.Y, aV2.X);
        }

        /// <summary>
        /// Calls Begin and End itself, so it must not run while Globals.SpriteBatch is already
        /// between Begin and End.
        /// </summary>
        public static void writeTextOnScreen(string aText, Vector2 aPos, Color aColour, bool aDropShadow)
        {
            Globals.SpriteBatch.Begin();
			if ( aDropShadow )
			{
				// The shadow is the same text in black one pixel right and down, drawn first so
				// the coloured text lands on top of it.
				aPos.X = aPos.X + 1;
                aPos.Y = aPos.Y + 1;
				Globals.SpriteBatch.DrawString(Globals.InfoFont, aText, aPos, Color.Black);
				aPos.X = aPos.X - 1;
                aPos.Y = aPos.Y - 1;
			}
            
            Globals.SpriteBatch.DrawString( Globals.InfoFont, aText, aPos, aColour);
            Globals.SpriteBatch.End();
        }

        // calc fps - the actual number of frames drawn.
        private static double iLatestFPS = 0.0;
        /// <summary>
        /// A zero recalc time marks "not started": the first call only records the clock and shows
        /// 0.
        /// </summary>
        private static double iLatestFPSRecalcTime = 0.0;
        private static int iFramesSinceRecalc = 0;
        public static void renderFPS(Vector2 aPos)
        {
            if (iLatestFPSRecalcTime == 0) // start and draw nothing
            {
                iLatestFPSRecalcTime = Globals.LatestGameTime.TotalGameTime.TotalMilliseconds;
                iLatestFPS = 0;
            }
            else
            {
                // Each call counts as one frame, so the figure is only meaningful if renderFPS is
                // called once per drawn frame.
                iFramesSinceRecalc++;
                double diffms = Globals.LatestGameTime.TotalGameTime.TotalMilliseconds - iLatestFPSRecalcTime;
                if (diffms >= 1000) // 1 second passed
                {
                    // Frames per elapsed millisecond, scaled to per second: 58 frames over 1012 ms
                    // gives about 57.3.
                    iLatestFPS = (iFramesSinceRecalc / diffms) * 1000;

                    // reset for next time slice
                    iLatestFPSRecalcTime = Globals.LatestGameTime.TotalGameTime.TotalMilliseconds;
                    iFramesSinceRecalc = 0;
                }
            }
            // The "##.#" format shows at most one decimal place, and a whole value such as 60.0
            // prints as "60".
            string fpsstr = "FPS: " + iLatestFPS.ToString("##.#");
            writeTextOnScreen(fpsstr, aPos, Color.Yellow, true );
        }

        /// <summary>
        /// Scratch vectors reused on every rayFromScreenPos call instead of allocating new ones.
        /// </summary>
        static private Vector3 iNearSource = new Vector3();
        static private Vector3 iFarSource = new Vector3();
        /// <summary>
        /// Unprojects the same screen point at depth 0 (near plane) and depth 1 (far plane) with an
        /// identity world matrix; the ray starts at the near point and aims at the far one.
        /// aScreenPos must be in the device viewport's coordinates.
        /// </summary>
        static public void rayFromScreenPos(Matrix aProjMatrix, Matrix aViewMatrix, Vector2 aScreenPos, ref Ray aOut)
        {
            iNearSource.X = aScreenPos.X;
            iNearSource.Y = aScreenPos.Y;
            iNearSource.Z = 0f;
            iFarSource.X = aScreenPos.X;
            iFarSource.Y = aScreenPos.Y;
            iFarSource.Z = 1f;

            // Find the mouse position in the 3 dimensions
            Vector3 nearPoint = Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Unproject(iNearSource, aProjMatrix, aViewMatrix, Matrix.Identity);
            Vector3 farPoint = Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Unproject(iFarSource, aProjMatrix, aViewMatrix, Matrix.Identity);

            // Point + direction
            Vector3 ray = farPoint - nearPoint;
            // The direction is unit length when it leaves this method.
            ray.Normalize();
            aOut.Position = nearPoint;
            aOut.Direction = ray;

        }

        /// <summary>
        /// Möller–Trumbore ray/triangle test. It outputs the hit distance in multiples of
        /// ray.Direction, or null when the determinant is too small, the hit lies outside the
        /// triangle, or the hit is behind the ray's start. The determinant's sign is not used to
        /// reject hits, so either face of the triangle can be hit.
        /// </summary>
        public static void rayIntersectsTriangle(ref Ray ray, ref Vector3 vertex1, ref Vector3 vertex2, ref Vector3 vertex3, out float? intersectionDistance)
        {
            // Use the triangle to form a parallelagram out of its sides
            Vector3 edge1;
            Vector3.Subtract(ref vertex2, ref vertex1, out edge1);
            Vector3 edge2;
            Vector3.Subtract(ref vertex3, ref vertex1, out edge2);

            // N = -(AB x BC). It turns out to be the Cross product of the two edges
            Vector3 normal;
            // Whatever its name, normal here is Direction × edge2, not the triangle's surface
            // normal; the determinant and u are both built from it.
            Vector3.Cross(ref ray.Direction, ref edge2, out normal);

            // Calculate the determinant (N.BC)
            float determinant;
            Vector3.Dot(ref edge1, ref normal, out determinant);

            // Treat triangles very close to 0 as never intersecting
            if (determinant > -float.Epsilon && determinant < float.Epsilon)
            {
                intersectionDistance = null;
                return;
            }

            // Calculate the first barycentric coordinate
            float inverseDeterminant = 1.0f / determinant;
            Vector3 rayToVertex;
            Vector3.Subtract(ref ray.Position, ref vertex1, out rayToVertex);
            float u;
            Vector3.Dot(ref rayToVertex, ref normal, out u);
            // u is the hit's weight along edge1; a point inside the triangle needs 0 ≤ u ≤ 1.
            u = u * inverseDeterminant;

            // We are outside the triangle if the first barycentric coordinate is out of bounds
            if (u < 0 || u > 1)
            {
                intersectionDistance = null;
                return;
            }

            // Calculate the second barycentric coordinate
            Vector3 rayToVertexCrossEdge1;
            Vector3.Cross(ref rayToVertex, ref edge1, out rayToVertexCrossEdge1);
            float v;
            Vector3.Dot(ref ray.Direction, ref rayToVertexCrossEdge1, out v);
            // v is the weight along edge2; a sum above 1 lies past the third edge, e.g. u=0.6 and
            // v=0.5 give 1.1 and miss.
            v = v * inverseDeterminant;

            // We are outside the triangle if the second barycentric coordinate is out of bounds
            if (v < 0 || u + v > 1)
            {
                intersectionDistance = null;
                return;
            }

            // The ray hits the triangle, if the distance along the ray is positive
            float distance;
            Vector3.Dot(ref edge2, ref rayToVertexCrossEdge1, out distance);
            // A negative distance means the plane is hit behind the ray origin.
            distance = distance * inverseDeterminant;
            if (distance < 0)
            {
                intersectionDistance = null;
                return;
            }

            // Output result
             intersectionDistance = distance;
        }

        // Taken from the XNA examples and slightly modified to accept a BoundingSphere instead of a test model
        public static float? RayIntersectsModel(Ray ray, Model model, Matrix modelTransform, out bool insideBoundingSphere, out Vector3 vertex1, out Vector3 vertex2, out Vector3 vertex3)
        {
            // The vertex outputs are zeroed first so they hold a defined value on every return
            // path, including a miss.
            vertex1 = vertex2 = vertex3 = Vector3.Zero;
            // Invert the model's transform to prevent us from having to
            // transform the vertices in the model.
            Matrix inverseTransform = Matrix.Invert(modelTransform);

            // Moving the ray into model space with the inverse transform lets the stored vertices
            // be tested untransformed; the winning triangle is mapped back to world space below.
            ray.Position = Vector3.Transform(ray.Position, inverseTransform);
            ray.Direction = Vector3.TransformNormal(ray.Direction, inverseTransform);

            // Tag must be a dictionary with "BoundingSphere" and "Vertices" entries. A Tag of
            // another type makes this cast throw InvalidCastException; a null Tag reaches the
            // explicit exception below.
            Dictionary<string, object> tagData = (Dictionary<string, object>)model.Tag;

            if (tagData == null)
            {
                throw new InvalidOperationException("Model.Tag is not set correctly. Make sure your model was built using the custom TrianglePickingProcessor.");
            }

            BoundingSphere boundingSphere = (BoundingSphere)tagData["BoundingSphere"];
            // Missing the bounding sphere lets the whole model be rejected without testing any
            // triangle.
            Nullable<float> intersection = boundingSphere.Intersects(ray);
            if (intersection == null)
            {
                insideBoundingSphere = false;
                return null;
            }

            insideBoundingSphere = true;
            {
                // Now loop through each triangle in the model to see if the ray
                // actually intersects the model itself.

                // Look for a triangle intersection.
                float? closestIntersection = null;
                Vector3[] vertices = (Vector3[])tagData["Vertices"];

                // The vertex array is read as a flat triangle list of three entries per triangle,
                // so its length must be a multiple of three.
                for (int i = 0; i < vertices.Length; i += 3)
                {
                    float? intersectionDistance;
                    rayIntersectsTriangle(ref ray, ref vertices[i], ref vertices[i + 1], ref vertices[i + 2], out intersectionDistance);
                    if (intersectionDistance != null)
                    {
                        // Keeps the nearest hit, and on equal distances the first one found; its
                        // vertices go out in world space through modelTransform.
                        if (closestIntersection == null || intersectionDistance < closestIntersection)
                        {
                            closestIntersection = intersectionDistance;
                            Vector3.Transform(ref vertices[i], ref modelTransform, out vertex1);
                            Vector3.Transform(ref vertices[i + 1], ref modelTransform, out vertex2);
                            Vector3.Transform(ref vertices[i + 2], ref modelTransform, out vertex3);
                        }
                    }
                }
                // Null here means the ray entered the bounding sphere but hit no triangle.
                return closestIntersection;
            }
        }

        /// <summary>
        /// Static scratch state reused on each mousePick call.
        /// </summary>
        static private Vector2 sVPPos = new Vector2();
        static private Ray sCursorRay = new Ray();
        static private GameWindowPosition sMousePos = new GameWindowPosition();
        /// <summary>
        /// Returns true and writes the hit point under the cursor; on a miss aIntersection is left
        /// unchanged. It uses the projection and view matrices from Globals.CurrentRenderOptions,
        /// so they must match what is on screen.
        /// </summary>
        public static bool mousePick(Model aModel, Matrix aWorldMatrix, ref Vector3 aIntersection)
        {
            sMousePos.set(Globals.CurrentMouseState.X, Globals.CurrentMouseState.Y);
            sMousePos.toViewportPosition(ref sVPPos);
            rayFromScreenPos(Globals.CurrentRenderOptions.iProjectionMatrix, Globals.CurrentRenderOptions.iViewMatrix, sVPPos, ref sCursorRay);
            bool insideBoundingSphere; Vector3 v1, v2, v3;

            float? dist = Utils.RayIntersectsModel(sCursorRay, aModel, aWorldMatrix, out insideBoundingSphere, out v1, out v2, out v3);
            if (dist != null)
            {
                // Hit point = ray origin + distance × direction, with the ray built here by
                // rayFromScreenPos.
                aIntersection = sCursorRay.Position + (dist.Value * sCursorRay.Direction);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counter-clockwise rotation for a y-up frame, e.g. (1,0) by π/2 gives about (0,1); on a
        /// y-down screen it turns clockwise.
        /// </summary>
        public static void rotateVector2(Vector2 vector, double angle, ref Vector2 aOut)
        {
            double sin = System.Math.Sin(angle);
            double cos = System.Math.Cos(angle);
            aOut.X = (float)(vector.X * cos - vector.Y * sin);
            aOut.Y = (float)(vector.Y * cos + vector.X * sin);
        }

        public static void drawText(String aText, SpriteFont aFont, Vector2 aPos, Color aColour)
        {
            // Null or empty text returns before the sprite batch is started.
            if (aText == null || aText.Length == 0)
                return;
            Vector2 lTextPos;
            // Centres the text on aPos and then moves it 20 pixels down, with the int casts
            // snapping to whole pixels. For example, text measuring 100×20 at (400,300) is drawn
            // at (350,310).
            lTextPos = aFont.MeasureString(aText) * 0.5f; // calculate half the size
            lTextPos.X = (int)(aPos.X - lTextPos.X);
            lTextPos.Y = (int)(aPos.Y - lTextPos.Y) + 20;
            Globals.SpriteBatch.Begin();
            Globals.SpriteBatch.DrawString(aFont, aText, lTextPos, aColour);
            Globals.SpriteBatch.End();
        }

        /// <summary>
        /// Inserts a comma before each group of three digits: 1234567 gives ",567", then
        /// ",234,567", then "1,234,567".
        /// </summary>
        public static string numberToString(int aNumber)
        {
            string s=""; 
            int temp = aNumber;
            while (temp>=1000)
            {
                int remainder = temp % 1000;
                // The "000" padding keeps inner zeros, so 1005 becomes "1,005" and not "1,5";
                // negative numbers skip the loop and print with no separators.
                s = "," + remainder.ToString("000") + s;
                temp = (temp - remainder) / 1000;
            }
            return temp.ToString() + s;
        }

        /// <summary>
        /// Entry 0 is a placeholder because DateTime.Month runs 1–12, so the month number indexes
        /// the array directly.
        /// </summary>
        private static string[] sShortMonthNames = new string[] { "?", "Jan", "Feb", "March", "April", "May", "June", "July", "Aug", "Sept", "Oct", "Nov", "Dec" };

        public static string dateToString(DateTime aDate)
        {
            // Day, month name and year separated by spaces, with no leading zero on the day.
            return aDate.Day.ToString() + " " + sShortMonthNames[aDate.Month] + " " + aDate.Year.ToString();
        }
    }
}
