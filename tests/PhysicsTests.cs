/*
 * Sets up a fresh physics world and scene graph before each test, builds circle bodies with child
 * circle geometries, and steps them at a fixed 60 frames per second through CoreController. `add`
 * gives each geometry iLog as its event target, so the tests can compare body state with which
 * geometries reported contacts. The constructor resets the shared statics in Globals, so no entity
 * from an earlier test stays in the scene or the simulator.
 */
using System;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using TeltaNex.Core;
using TeltaNex.Entities;
using TeltaNex.Events;
using Xunit;
using static FarseerGames.FarseerPhysics.CollisionCategory;

namespace Game_01.Tests
{
    /// <summary>Balls and pegs built as the game builds them, run frame by frame through CoreController.</summary>
    public class PhysicsTests
    {
        EventLog iLog = new EventLog();
        /// <summary>
        /// Zero total time and a 1/60 s elapsed time, reused for every frame, so each step advances
        /// the simulation by the same amount.
        /// </summary>
        GameTime iFrame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(1000.0 / 60.0));

        public PhysicsTests()
        {
            // Gravity points down the Y axis, so "up" in the assertions means positive Y; the
            // sensor test's expected speed comes from this 110.
            Globals.PhysicsSimulator = new PhysicsSimulator(new Vector2(0, -110));
            Globals.PhysicsSimulatorPaused = false;
            Globals.iGameSpeedFactor = 1.0f;
            Globals.CurrentViewportSettings = new TeltaNex.ViewportSettings();
            Globals.CurrentSceneGraph = EntityFactory.create<EntitySceneGraph>("Scene Graph");
        }

        void run(int aFrames)
        {
            for (int i = 0; i < aFrames; i++)
            {
                // Each frame is begin then end update with the same GameTime.
                CoreController.beginUpdate(iFrame);
                CoreController.endUpdate(iFrame);
            }
        }

        /// <summary>
        /// Returns the geometry, not the body; `body` reaches the body through Parent, which holds
        /// because the geometry is added as the body's child here.
        /// </summary>
        EntityFarseerGeometry add(float aX, float aY, float aRadius, bool aStatic, CollisionCategory aCategory = All,
                                  CollisionCategory aCollidesWith = All, int aGroup = 0, EntityBase aParent = null)
        {
            EntityFarseerBody lBody = new EntityFarseerBody();
            lBody.makeCircle(aRadius, 1f);
            lBody.Data.Body.IsStatic = aStatic;
            EntityFarseerGeometry lGeom = new EntityFarseerGeometry();
            lBody.addChild(lGeom);
            lGeom.Data.CollisionCategories = aCategory;
            lGeom.Data.CollidesWith = aCollidesWith;
            lGeom.Data.CollisionGroup = aGroup;
            lGeom.makeCircle(aRadius, 32);
            lGeom.EventReportTarget = iLog;
            lBody.Transform.Position = new Vector3(aX, aY, 0);
            // Only dynamic bodies get moveBodyToTransformMatrix; the pivot test checks that a
            // static body still ends up where its transform puts it.
            if (!aStatic)
            {
                lBody.moveBodyToTransformMatrix(Matrix.Identity);
            }
            (aParent ?? Globals.CurrentSceneGraph).addChild(lBody);
            return lGeom;
        }

        static EntityFarseerBody body(EntityFarseerGeometry aGeom)
        {
            return (EntityFarseerBody)aGeom.Parent;
        }

        [Fact]
        public void BallBouncesOffPegAndBothGeomsReportTheContact()
        {
            EntityFarseerGeometry lPeg = add(0, 0, 1.85f, true);
            EntityFarseerGeometry lBall = add(0.8f, 12, 1f, false);
            // Stops at the first frame that logs any event, so the velocity read below is the one
            // just after first contact. The ball must fall about 9.3 units before the circles
            // touch, roughly 25 frames, well inside the 120-frame cap.
            for (int lFrames = 0; iLog.iEvents.Count == 0 && lFrames < 120; lFrames++)
            {
                run(1);
            }

            Vector2 lVelocity = body(lBall).Data.Body.LinearVelocity;
            // The ball starts 0.8 to the right of the peg's centre, so a bounce must send it up
            // and to the right.
            Assert.True(lVelocity.Y > 0 && lVelocity.X > 0, "ball goes up and off its side of the peg: " + lVelocity);
            Assert.Equal(Vector2.Zero, body(lPeg).Data.Body.Position);
            Assert.Equal(new Vector3(body(lBall).Data.Body.Position, 0), body(lBall).getWorldTransform().Translation);
            Assert.Contains(lPeg, iLog.iSenders);
            Assert.Contains(lBall, iLog.iSenders);
            for (int i = 0; i < iLog.iEvents.Count; i++)
            {
                EventGeometryCollision lEvent = (EventGeometryCollision)iLog.iEvents[i];
                Assert.Equal(EventBase.EventType.GeometryCollisionEvent, lEvent.Type);
                // Events and senders are logged in step, so index i pairs each event with the
                // geometry that sent it.
                Assert.Same(iLog.iSenders[i], lEvent.EntityA);
                Assert.Same(lEvent.EntityA == lPeg ? lBall : lPeg, lEvent.EntityB);
                // A unit normal from the reporting geom toward the other one.
                Vector2 lNormal = lEvent.ContactList[0].Normal;
                Assert.Equal(1f, lNormal.Length(), 3);
                Vector2 lAToB = body(lEvent.EntityB).Data.Body.Position - body(lEvent.EntityA).Data.Body.Position;
                // For a unit normal the dot product is |AB| times the cosine of the angle between
                // them, so this allows up to about 26 degrees between the normal and the line
                // between the centres.
                Assert.True(Vector2.Dot(lNormal, lAToB) > 0.9f * lAToB.Length(), "normal " + lNormal + " vs " + lAToB);
            }
        }

        [Fact]
        public void FilteredGroupedAndDeletedPairsPassThrough()
        {
            // Pegs as the game files them: Cat1, colliding with balls of Cat4 and Cat5.
            for (int i = 0; i < 5; i++)
            {
                // Peg i sits at x = 20·i, right under ball i; only peg 2 is in group 7.
                add(20 * i, 0, 1.85f, true, Cat1, Cat4 | Cat5, i == 2 ? 7 : 0);
            }
            EntityFarseerGeometry[] lBalls =
            {
                add(0, 6, 1f, false, Cat4, Cat1),       // collides
                add(20, 6, 1f, false, Cat2, Cat2),      // neither accepts the other
                add(40, 6, 1f, false, Cat4, Cat1, 7),   // same group as the peg
                add(60, 6, 1f, false, Cat4, Cat2),      // only the peg accepts the ball: collides
                add(80, 6, 1f, false, Cat4, Cat1),      // peg deleted
            };
            // Pegs were added first to a fresh scene graph, so child 4 is the peg at x = 80, under
            // ball 4.
            Globals.CurrentSceneGraph.Children[4].flagForDelete();
            run(30);

            foreach (int i in new[] { 0, 3 })
            {
                Assert.True(body(lBalls[i]).Data.Body.Position.Y > 0, "ball " + i + " rests on its peg");
                Assert.Contains(lBalls[i], iLog.iSenders);
            }
            foreach (int i in new[] { 1, 2, 4 })
            {
                // In 30 frames free fall from y = 6 drops about 13.75, while a ball held by its
                // peg keeps its centre above 0; -3 lies just under the lowest point a ball
                // touching the peg can have its centre at (-1.85 - 1).
                Assert.True(body(lBalls[i]).Data.Body.Position.Y < -3, "ball " + i + " falls through");
                Assert.DoesNotContain(lBalls[i], iLog.iSenders);
            }
        }

        [Fact]
        public void SensorReportsTheBallWithoutDeflectingIt()
        {
            EntityFarseerGeometry lSensor = add(0, 0, 1.85f, false);
            lSensor.Geometry.IsSensor = true;
            EntityFarseerGeometry lBall = add(0.8f, 6, 1f, false);
            run(30);

            Assert.Contains(lSensor, iLog.iSenders);
            Assert.Contains(lBall, iLog.iSenders);
            Vector2 lVelocity = body(lBall).Data.Body.LinearVelocity;
            // An exact zero shows the sensor never pushed the ball sideways, though the two
            // overlap from the 0.8 offset.
            Assert.Equal(0f, lVelocity.X);
            // Unhindered fall for 30 frames of 1/60 s gives -110 × 0.5 = -55, checked to one
            // decimal place.
            Assert.Equal(-110f * 30 / 60, lVelocity.Y, 1);
            Assert.Equal(Vector2.Zero, body(lSensor).Data.Body.Position);
        }

        [Fact]
        public void StaticPegFollowsItsPivotAndNothingElse()
        {
            Entity3DTransform lPivot = new Entity3DTransform();
            Globals.CurrentSceneGraph.addChild(lPivot);
            lPivot.iTransform.Position = new Vector3(0, 50, 0);
            EntityFarseerGeometry lPeg = add(5, 0, 1.85f, true, aParent: lPivot);
            add(5, 60, 1f, false);
            run(60);

            Assert.NotEmpty(iLog.iEvents);
            // The peg's local (5, 0) plus the pivot's (0, 50).
            Assert.Equal(new Vector2(5, 50), body(lPeg).Data.Body.Position);

            // The level pivot turns a half circle at load and moves its pegs with it.
            lPivot.iTransform.setRotation(Vector3.UnitZ, MathHelper.Pi);
            run(1);
            // Turning local (5, 0) by π gives (-5, 0), which the pivot moves to (-5, 50); compared
            // to three places since the float rotation is not exact.
            Assert.Equal(-5f, body(lPeg).Data.Body.Position.X, 3);
            Assert.Equal(50f, body(lPeg).Data.Body.Position.Y, 3);
        }
    }
}
