/*
 * Builds a path of straight segments through the Transform3D entities among the spline's children,
 * in the order they are collected. When flagged, update gathers those waypoints and, if AutoSmooth
 * is set, points each toward the next. It then samples 101 evenly spaced points into a vertex
 * array. The flag is cleared after a rebuild, so flagForUpdate must be called after waypoints
 * change. getPoint and getTransform give a position or an oriented transform at a progress from 0
 * to 1 along the path.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TeltaNex.Entities
{
    public class EntitySpline : EntityBase
    {
        #region Private Members

        const int iRenderResolution = 100;
        private static Color sSplineColour = Color.Orange;
        private VertexDeclaration iVertexDeclaration;
        private VertexPositionColor[] iVerts;
        private int iTotalLineCount = 0;
        private bool iFlaggedForUpdate = true;

        private List<Entity3DTransform> iWaypoints = new List<Entity3DTransform>(2);

        #endregion

        #region Public Functions/Properties

        public EntitySpline()
            : base(EntityTypeEnum.Spline)
        {
            iEntityData = new EntitySpline_Data();
        }

        public EntitySpline_Data Data
        {
            get
            {
                return ((EntitySpline_Data)iEntityData);
            }
        }

        public void flagForUpdate()
        {
            iFlaggedForUpdate = true;
        }

        public override void update(ref Matrix aWorldMatrix)
        {
            try
            {
                // An exception in the rebuild, such as too few waypoints, is caught below before
                // the flag is cleared, so the rebuild is retried on every update until it
                // succeeds.
                if (iFlaggedForUpdate)
                {
                    updateWaypoints();

                    if (Data.AutoSmooth)
                    {
                        smooth();
                    }

                    reconstructVertices();
                    iFlaggedForUpdate = false;
                }
            }
            catch (Exception exception)
            {
                string message = exception.Message;
            }

            base.update(ref aWorldMatrix);
        }

        public override void render(ref Matrix aWorldMatrix)
        {
            base.render(ref aWorldMatrix);
        }

        public void smooth()
        {
            if (iWaypoints.Count < 2)
            {
                throw new Exception("Splines must have at least 2 waypoints.");
            }

            for (int i = 0; i < iWaypoints.Count - 1; ++i)
            {
                iWaypoints[i].iTransform.lookAt(iWaypoints[i + 1].iTransform.Position);
            }

            // The last waypoint has no successor, so it is turned to face onward along the final
            // segment; when it sits on the previous waypoint the difference has no direction and
            // it is left as is.
            if (iWaypoints[iWaypoints.Count - 1].iTransform.Position != iWaypoints[iWaypoints.Count - 2].iTransform.Position)
            {
                Vector3 diff = iWaypoints[iWaypoints.Count - 1].iTransform.Position - iWaypoints[iWaypoints.Count - 2].iTransform.Position;
                diff.Normalize();
                iWaypoints[iWaypoints.Count - 1].iTransform.lookAt(iWaypoints[iWaypoints.Count - 1].iTransform.Position + diff);
            }
        }

        public Vector3 getPoint(double aProgress)
        {
            if (iWaypoints.Count < 2)
            {
                throw new Exception("Splines must have at least 2 waypoints.");
            }

            if (aProgress > 1.0)
            {
                aProgress = 1.0;
            }

            if (aProgress < 0.0)
            {
                aProgress = 0.0;
            }

            int lNumberOfWaypoints = iWaypoints.Count - 1;
            // Example with 3 waypoints: there are 2 segments, and progress 0.75 gives segment 1
            // and local time 0.75 - 0.5 = 0.25. Scaled by 2 that is 0.5, halfway between waypoints
            // 1 and 2.
            int lCurrentWaypoint = (int)((float)(lNumberOfWaypoints) * aProgress);
            double lParametricInterval = 1.0 / lNumberOfWaypoints;
            double lParametricTime = aProgress - (lCurrentWaypoint * lParametricInterval);

            double lParametricTimeScaled = lParametricTime * lNumberOfWaypoints;

            // Only progress 1.0 lands here, where there is no following waypoint to blend with.
            if (lCurrentWaypoint == lNumberOfWaypoints)
            {
                return (iWaypoints[lCurrentWaypoint].iTransform.Position);
            }

            Transform3D waypoint1Transform = iWaypoints[lCurrentWaypoint].iTransform;
            Transform3D waypoint2Transform = iWaypoints[lCurrentWaypoint + 1].iTransform;

            return (waypoint1Transform.Position + ((waypoint2Transform.Position - waypoint1Transform.Position) * (float)lParametricTimeScaled));
        }

        public Transform3D getTransform(double aProgress)
        {
            // Wraps progress so 1.0 becomes 0.0, the start; negative values stay negative and
            // getPoint clamps them to 0.
            aProgress %= 1.0;

            Transform3D theresult = new Transform3D();
            //Because the adgvance is so small, just snap to the end
            if (aProgress > 0.995f)
            {
                // Above 0.995 the 0.005 look-ahead would pass the end, so the last waypoint's own
                // transform is returned.
                return (iWaypoints[iWaypoints.Count - 1].iTransform);
            }

            double tdelta = 0.005f;
            double lookAheadProg = aProgress + tdelta;
            Vector3 pos1 = getPoint(aProgress);
            Vector3 pos2 = getPoint(lookAheadProg);
            theresult.Position = pos1;
            theresult.lookAt(pos2);

            return(theresult);
        }

        #endregion

        #region Private Functions

        private void updateWaypoints()
        {
            iWaypoints.Clear();
            // With fewer than 2 children the list stays empty, so the later rebuild steps throw
            // and update discards the exception.
            if (Children.Count < 2)
            {
                return;
            }
            iWaypoints = new List<Entity3DTransform>();
            EntityBase.getEntitiesOfType<Entity3DTransform>(Children, EntityTypeEnum.Transform3D, iWaypoints);
        }

        private void reconstructVertices()
        {
            iTotalLineCount = 0;

            if (iWaypoints.Count < 2)
            {
                throw new Exception("Splines must have at least 2 waypoints.");
            }

            // 101 points at progress 0, 0.01, ... 1.0 give the 100 line segments counted in
            // iTotalLineCount.
            iVerts = new VertexPositionColor[iRenderResolution + 1];
            float interval = 1 / (float)(iRenderResolution);

            for (int i = 0; i <= iRenderResolution; ++i)
            {
                float time = interval * i;

                //Line +----
                iVerts[i].Position = getPoint(time);
                iVerts[i].Color = sSplineColour;
            }
            iTotalLineCount = iRenderResolution;
        }
        #endregion
    }
}
