/*
 * Tests the engine: loading scene XML into entity trees with physics bodies and geoms, mouse
 * events on screen quads, timed glides, reading transforms, the vector-to-vector turn and the
 * bloom presets. Much of this works through shared static state in Globals: the physics world, the
 * two mouse states and the value-modifier manager. Each test therefore sets the parts it reads
 * before using them. xUnit makes a new EngineTests for each test, so each test gets its own scene
 * file path, and Dispose deletes that file. EventLog stands in for a quad's target: it collects
 * what the quads report, and the mouse helper drains it once per cursor move.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TeltaNex;
using TeltaNex.Core;
using TeltaNex.Core.SpecialEffects;
using TeltaNex.Entities;
using TeltaNex.Events;
using Xunit;
using static TeltaNex.Events.EventBase.EventType;

namespace Game_01.Tests
{
    /// <summary>Report target that logs events and who passed them on; iOnEvent may act on them.</summary>
    class EventLog : EntityBase
    {
        /// <summary>
        /// Parallel lists: iSenders[k] is the entity that passed on iEvents[k].
        /// </summary>
        public List<EventBase> iEvents = new List<EventBase>();
        public List<EntityBase> iSenders = new List<EntityBase>();
        /// <summary>
        /// Optional hook, run after the event is logged, so the event stays recorded even when the
        /// hook disposes things.
        /// </summary>
        public Action<EventBase> iOnEvent;

        public EventLog() : base(EntityTypeEnum.Group)
        {
        }

        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
            iEvents.Add(aEvent);
            iSenders.Add(aEntity);
            if (iOnEvent != null)
            {
                iOnEvent(aEvent);
            }
        }

        /// <summary>
        /// Drains both lists, so the next call returns only events logged after this one.
        /// </summary>
        public EventBase.EventType[] takeTypes()
        {
            EventBase.EventType[] lTypes = iEvents.ConvertAll(e => e.Type).ToArray();
            iEvents.Clear();
            iSenders.Clear();
            return lTypes;
        }
    }

    public class EngineTests : IDisposable
    {
        string iPath = Path.Combine(Path.GetTempPath(), "peg-scene-" + Guid.NewGuid().ToString("N") + ".xml");

        public EngineTests()
        {
            // Gives each test a fresh world with downward gravity, so bodies loaded here never
            // join a world left behind by another test.
            Globals.PhysicsSimulator = new PhysicsSimulator(new Vector2(0, -110));
        }

        public void Dispose()
        {
            File.Delete(iPath);
        }

        /// <summary>
        /// One group record: an EntityBaseData element followed by its Settings element. {0} is the
        /// label, and a Children element may follow the pair.
        /// </summary>
        const string GROUP = "<EntityBaseData TypeName='Group' Label='{0}' /><Settings />";

        void writeScene(string aRecords)
        {
            // Wraps the records in the root element, with the namespace prefix the loader reads.
            File.WriteAllText(iPath, "<Evnezo:SceneHierarchy xmlns:Evnezo='TeltaNex'>" + aRecords + "</Evnezo:SceneHierarchy>");
        }

        [Fact]
        public void NestedSceneLoadsWithBuiltPhysicsAndSiblingRoots()
        {
            // Names match whatever the culture's casing rules: Turkish upper-cases i to a dotted İ.
            CultureInfo lCulture = CultureInfo.CurrentCulture;
            // Under tr-TR, lower-case i upper-cases to a dotted İ, so label or type-name lookups
            // that depend on casing would fail here.
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            // Two root records, First and Second. First holds a hidden Transform3D, which holds
            // the static body Peg, which holds the geometry PegGeom.
            writeScene(string.Format(GROUP, "First") + @"<Children>
                <EntityBaseData TypeName='Transform3D' Visible='false' /><Settings><Transform3DData>
                    <Position X='10' Y='5' Z='0' /><Rotation X='0' Y='0' Z='0' W='1' /><Scale X='1' Y='1' Z='1' />
                </Transform3DData></Settings><Children>
                    <EntityBaseData TypeName='FarseerBody' Label='Peg' /><Settings>
                        <FarseerBodyData Shape='2' IsStatic='true' IgnoreGravity='true' Mass='10' Width='1' Height='1' Radius='1.85' NumOfEdges='32' />
                    </Settings><Children>
                        <EntityBaseData TypeName='FarseerGeometry' Label='PegGeom' /><Settings>
                            <FarseerGeometryData Shape='2' Width='1' Height='1' Radius='1.85' NumOfEdges='33' CollisionGroup='3' CollisionCategories='1' CollidesWith='24' />
                        </Settings>
                    </Children>
                </Children>
            </Children>" + string.Format(GROUP, "Second"));
            EntityGroup lRoot = new EntityGroup();
            EntityBase lFirst = null;
            // The callback receives the first root entity loaded. The children are only asserted
            // after mountLoadedObjects.
            LoadJob lJob = new LoadJob(lRoot, iPath, delegate(ref EntityBase aFirst, object aUserData) { lFirst = aFirst; }, null);
            lJob.execute();
            lJob.mountLoadedObjects();

            // Only the two top-level records become children of lRoot; the nested ones hang under
            // First.
            Assert.Equal(2, lRoot.Children.Count);
            Assert.Equal("First", lFirst.Base_Data.Label);
            Assert.Equal("Second", lRoot.Children[1].Base_Data.Label);
            EntityFarseerBody lPeg = (EntityFarseerBody)lRoot.findDescendant("Peg");
            EntityFarseerGeometry lGeom = (EntityFarseerGeometry)lRoot.findDescendant("PegGeom");
            Assert.Same(lFirst, lPeg.Parent.Parent);
            Assert.False(lPeg.Parent.Base_Data.Visible);
            Assert.Same(lPeg, lGeom.Parent);
            Assert.True(lPeg.Data.Body.IsStatic);
            Assert.True(lPeg.Data.Body.IgnoreGravity);
            Assert.Same(lPeg.Data.Body, lGeom.Geometry.Body);
            Assert.Equal(3, lGeom.Geometry.CollisionGroup);
            Assert.Equal(CollisionCategory.Cat1, lGeom.Geometry.CollisionCategories);
            // CollidesWith='24' is 8 + 16, which is bits 1 << 3 and 1 << 4, so Cat4 | Cat5.
            // CollisionCategories='1' is Cat1.
            Assert.Equal(CollisionCategory.Cat4 | CollisionCategory.Cat5, lGeom.Geometry.CollidesWith);

            Matrix lIdentity = Matrix.Identity;
            // Updating through the parent transform at (10, 5, 0) must put the static body at its
            // X and Y.
            lRoot.update(ref lIdentity);
            Assert.Equal(new Vector2(10, 5), lPeg.Data.Body.Position);
            CultureInfo.CurrentCulture = lCulture;
        }

        [Fact]
        public void RecordsThatCannotBeLoadedAreSkippedOrThrow()
        {
            // An unknown Stray element with a group inside it, a record of an unknown type, and a
            // Children element with no owner before it: only Kept should load.
            writeScene("<Stray A='1'>" + string.Format(GROUP, "InStray") + "</Stray>"
                + "<EntityBaseData TypeName='Backdrop' /><Settings><BackdropData X='1' /></Settings>"
                + "<Children>" + string.Format(GROUP, "Orphan") + "</Children>" + string.Format(GROUP, "Kept"));
            EntityGroup lRoot = new EntityGroup();
            // The return value is the first entity loaded, not the root passed in.
            EntityBase lFirst = EntityBase.loadHierarchyFromFile(lRoot, iPath);
            // The file is closed once read.
            File.Open(iPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            // Neither InStray nor Orphan became a child of lRoot.
            Assert.Single(lRoot.Children);
            Assert.Equal("Kept", lFirst.Base_Data.Label);

            // A FarseerBody record whose settings carry FarseerGeometryData: loading must throw an
            // Exception whose message is exactly "Read error".
            writeScene("<EntityBaseData TypeName='FarseerBody' /><Settings><FarseerGeometryData Shape='2' Width='1' Height='1' "
                + "Radius='1' NumOfEdges='8' CollisionGroup='0' CollisionCategories='1' CollidesWith='1' /></Settings>");
            Assert.Equal("Read error", Assert.Throws<Exception>(() => EntityBase.loadHierarchyFromFile(new EntityGroup(), iPath)).Message);
        }

        /// <summary>Moves the cursor as the pad does, runs ScreenQuadManager, and gives what aLog heard.</summary>
        static EventBase.EventType[] mouse(EventLog aLog, float aX, float aY, bool aLeft, bool aRight = false)
        {
            // Drops events from earlier calls, so the result holds only what this update produced.
            aLog.takeTypes();
            // The previous state takes the old current one before the new current is built, so
            // ScreenQuadManager can find button edges by comparing the two.
            Globals.PreviousMouseState.copy(Globals.CurrentMouseState);
            Globals.CurrentMouseState = new SimpleMouseState();
            Globals.CurrentMouseState.X = aX;
            Globals.CurrentMouseState.Y = aY;
            Globals.CurrentMouseState.LeftButton = aLeft ? ButtonState.Pressed : ButtonState.Released;
            Globals.CurrentMouseState.RightButton = aRight ? ButtonState.Pressed : ButtonState.Released;
            ScreenQuadManager.update();
            return aLog.takeTypes();
        }

        static ScreenQuad makeQuad(EntityBase aTarget)
        {
            ScreenQuad lQuad = new ScreenQuad();
            // The quad spans 50 by 40 from (100, 100); the test's point (150, 140) still hovers,
            // so the far corner counts as inside.
            lQuad.Position.set(100, 100);
            lQuad.Width = 50;
            lQuad.Height = 40;
            lQuad.MouseActivityTarget = aTarget;
            return lQuad;
        }

        [Fact]
        public void CursorOverQuadGivesHoverAndButtonEdges()
        {
            EventLog lLog = new EventLog();
            ScreenQuad lQuad = makeQuad(lLog);
            Assert.Empty(mouse(lLog, 10, 10, false));
            // Entering the quad gives a single hover begin. Staying inside without a button change
            // gives nothing.
            Assert.Equal(new[] { MouseHoverBeginEvent }, mouse(lLog, 120, 120, false));
            Assert.Empty(mouse(lLog, 150, 140, false));
            Assert.Equal(new[] { LButtonPressedEvent }, mouse(lLog, 150, 140, true));
            Assert.Empty(mouse(lLog, 130, 130, true));
            // Releasing left and pressing right in one update gives both events, release first.
            Assert.Equal(new[] { LButtonReleasedEvent, RButtonPressedEvent }, mouse(lLog, 130, 130, false, true));
            // Pressing left while leaving gives only the hover end, with no press.
            Assert.Equal(new[] { MouseHoverEndEvent }, mouse(lLog, 10, 10, true));
            lQuad.dispose();
        }

        [Fact]
        public void DisabledPausedOrDisposedQuadsGetNoEvents()
        {
            EventLog lLog = new EventLog();
            EventLog lOtherLog = new EventLog();
            ScreenQuad lQuad = makeQuad(lLog);
            ScreenQuad lOther = makeQuad(lOtherLog);
            mouse(lLog, 10, 10, false);
            mouse(lLog, 120, 120, false);

            // A hovered quad turned off gets its hover end, then nothing.
            lQuad.Enabled = false;
            // Disabling a hovered quad ends its hover once. After that, presses over it report
            // nothing.
            Assert.Equal(new[] { MouseHoverEndEvent }, mouse(lLog, 120, 120, false));
            Assert.Empty(mouse(lLog, 120, 120, true));
            lQuad.Enabled = true;
            // Disabling the target entity instead of the quad also silences everything. Enabling
            // it again starts a fresh hover begin.
            lLog.setEnabled(false, false);
            Assert.Empty(mouse(lLog, 120, 120, false));
            lLog.setEnabled(true, false);
            Assert.Equal(new[] { MouseHoverBeginEvent }, mouse(lLog, 120, 120, false));

            // A press handler that closes the other quad, as a window's button does.
            lOtherLog.takeTypes();
            // Disposing a quad from inside another quad's handler, during
            // ScreenQuadManager.update, must not break that update, and must leave the disposed
            // quad's target hearing nothing more.
            lLog.iOnEvent = e => lOther.dispose();
            Assert.Equal(new[] { LButtonPressedEvent }, mouse(lLog, 120, 120, true));
            mouse(lLog, 10, 10, false);
            Assert.Empty(lOtherLog.takeTypes());
            lQuad.dispose();
        }

        [Fact]
        public void TransformsAndCamerasGlideTurnAndWalkWhereTheyAreSent()
        {
            // Each modifier update is taken to advance by this 100 ms elapsed time, so tick(n)
            // covers n × 100 ms.
            Globals.LatestGameTime = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100));
            // Only creates viewport settings when no earlier code has set them.
            Globals.CurrentViewportSettings ??= new ViewportSettings();
            void tick(int aCount)
            {
                for (int i = 0; i < aCount; i++)
                {
                    Globals.ValueModifierManager.update();
                }
            }
            ValueModifier.InterpolationStyleType LINEAR = ValueModifier.InterpolationStyleType.Linear;

            // A camera glide redirected to a point runs its own length and then a rig glide starts anew.
            EntityCameraRig lRig = new EntityCameraRig();
            EntityCameraRig lTarget = new EntityCameraRig();
            lTarget.Camera.WorldTransform.Position = new Vector3(8, 0, 0);
            bool lDone = false;
            lRig.moveTo(ref lTarget, 1000, LINEAR, null);
            tick(2);
            // The redirect runs its own 2000 ms, not the 800 ms left of the first glide: after 10
            // ticks (1000 ms) it is not done, after 20 ticks (2000 ms) it is.
            lRig.moveTo(new Vector3(0, 4, 0), 2000, LINEAR, () => lDone = true);
            tick(10);
            Assert.False(lDone);
            tick(10);
            Assert.True(lDone);
            Assert.Equal(new Vector3(0, 4, 0), lRig.Camera.WorldTransform.Position);
            lRig.moveTo(ref lTarget, 100, LINEAR, null);
            tick(2);
            Assert.Equal(new Vector3(8, 0, 0), lRig.Camera.WorldTransform.Position);

            // A glide that its completion callback starts runs to its own end.
            lDone = false;
            // 300 ms plus 300 ms is 6 ticks. The seventh tick gives margin for the chained glide
            // to finish.
            lRig.moveTo(new Vector3(1, 0, 0), 300, LINEAR, () => lRig.moveTo(new Vector3(0, 0, 6), 300, LINEAR, () => lDone = true));
            tick(7);
            Assert.True(lDone);
            Assert.Equal(new Vector3(0, 0, 6), lRig.Camera.WorldTransform.Position);

            // A second moveTo replaces the first rather than being cut short by it.
            Transform3D lTransform = new Transform3D();
            lDone = false;
            lTransform.moveTo(new Vector3(10, 0, 0), 300, LINEAR);
            tick(1);
            // Started after one tick of the 300 ms move. After 4 more ticks (400 ms) it is not
            // done, after 11 ticks (1100 ms) it is, and it ends at its own target.
            lTransform.moveTo(new Vector3(0, 20, 0), 1000, LINEAR, () => lDone = true);
            tick(4);
            Assert.False(lDone);
            tick(7);
            Assert.True(lDone);
            Assert.Equal(new Vector3(0, 20, 0), lTransform.Position);

            // A saved zero rotation loaded over a turned transform draws unturned, as a new one does.
            lTransform.setRotation(Vector3.Up, 1.0f);
            // An all-zero rotation, W included, is read over a turned transform.
            XmlTextReader lReader = new XmlTextReader(new StringReader("<Transform3DData><Position X='0' Y='0' Z='0' />"
                + "<Rotation X='0' Y='0' Z='0' W='0' /><Scale X='1' Y='1' Z='1' /></Transform3DData>"));
            lReader.MoveToContent();
            lTransform.readSettings(lReader);
            Assert.Equal(Matrix.Identity, lTransform.RotationMatrix);

            // Turning a direction onto itself, or onto its opposite.
            Matrix lTurn = new Matrix();
            TeltaNex.Util.Math.createVectorToVectorMatrix(Vector3.Forward, Vector3.Forward, ref lTurn);
            Assert.Equal(Matrix.Identity, lTurn);
            // Opposite directions need a half turn; the test checks that Right maps onto Left.
            TeltaNex.Util.Math.createVectorToVectorMatrix(Vector3.Right, Vector3.Left, ref lTurn);
            Assert.Equal(Vector3.Left, Vector3.Transform(Vector3.Right, lTurn));

            // A spline walker under another kind of parent stays where it is.
            EntityGroup lGroup = new EntityGroup();
            lGroup.addChild(new EntitySplineWalker());
            Matrix lIdentity = Matrix.Identity;
            // No assertion follows: the update must simply not throw for a walker whose parent is
            // a plain group.
            lGroup.update(ref lIdentity);
        }

        [Fact]
        public void EveryBloomPresetTheGameSelectsExistsAndBlurs()
        {
            // The preset indices the game picks; each must exist in the table.
            foreach (int i in new[] { 0, 5, 6, 7, 9 })
            {
                Assert.True(i < BloomSettings.PresetSettings.Length, "preset " + i);
            }
            foreach (BloomSettings lPreset in BloomSettings.PresetSettings)
            {
                // Every preset blurs by a positive amount. The preset name is the failure message.
                Assert.True(lPreset.BlurAmount > 0, lPreset.Name);
            }
        }
    }
}
