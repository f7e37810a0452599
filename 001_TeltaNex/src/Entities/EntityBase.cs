/*
 * Serves as the base for every scene entity. Each entity keeps a tree of parent and child
 * entities, its own event manager, and shared data such as type, GUID, label, flags and lifetime
 * in Base_Data. Recursive methods walk the tree for searching, counting, enabling, updating and
 * rendering, and update visits children before the entity itself and counts down its lifetime.
 * Deletion happens in two phases: flagForDelete only marks a subtree, and a later
 * deleteFlaggedChildren call disposes flagged entities and unlinks them. A hierarchy is saved as
 * XML by writing each entity's base data, then a Settings element, then a Children element, and it
 * is loaded by building entities from the reader through EntityFactory and attaching them to a
 * given root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TeltaNex.Core;
using TeltaNex.Events;
using Microsoft.Xna.Framework;
using System.Xml;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace TeltaNex.Entities
{
    public abstract class EntityBase : TeltaNex.Events.IEntityEventReportTarget
    {
        /// <summary>
        /// Kept in step with the parent's iChildren by addChild; getWorldTransform and
        /// isDescendantOf walk up through this link.
        /// </summary>
        private EntityBase iParent;
        private GameTime iCreationTime;
        private bool iFlaggedForDelete; //Gets set to true once this entity is flagged for delete.
        private object iUserData;

        /// <summary>
        /// Values index iTypeNameStrings, so EntityTypeCount must stay last, and any new value
        /// needs its name inserted at the same position in the array.
        /// </summary>
        public enum EntityTypeEnum
        {
            Unknown,
            Transform3D,
            Backdrop,
            Group,
            Spline,
            StaticModel,
            SceneGraph,
            ScreenQuad,
            SplineWalker,
            FarseerBody,
            FarseerGeometry,
            ReferenceGrid,
            PushButton,
            TextItem,
            CameraRig,
            Ribbon,
            LightningBolt,
            ParticleEmitter,

            EntityTypeCount
        };
        /// <summary>
        /// The array is sized by EntityTypeCount, so the compiler rejects an initializer with a
        /// different number of names, but it does not check order, which must match the enum.
        /// </summary>
        private static string[] iTypeNameStrings = new string[(int)EntityBase.EntityTypeEnum.EntityTypeCount]
        {
            "Unknown",
            "Transform3D",
            "Backdrop",
            "Group",
            "Spline",
            "StaticModel",
            "SceneGraph",
            "ScreenQuad",
            "SplineWalker",
            "FarseerBody",
            "FarseerGeometry",
            "ReferenceGrid",
            "PushButton",
            "TextItem",
            "CameraRig",
            "Ribbon",
            "LightningBolt",
            "ParticleEmitter"
        };

        //General
        private static ulong sAutoEntityIDCounter = 0;
        /// <summary>
        /// Shared by all entities and raised only by getNextAvailableGUID's pre-increment, so the
        /// first entity created gets GUID 1 and each later one gets the next number.
        /// </summary>
        private static uint iLargestKnownGUID = 0;

        /// <summary>
        /// The Children property exposes this same list. Within this class it changes only through
        /// addChild, removeChild and deleteFlaggedChildren.
        /// </summary>
        protected List<EntityBase> iChildren = new List<EntityBase>();

        public TeltaNex.Events.EventManager EventManager = new TeltaNex.Events.EventManager();
        public TeltaNex.Events.IEntityEventReportTarget EventReportTarget; //Entity that will recieve events.
        /// <summary>
        /// Holds subclass-specific settings for writeSettings and readSettings. The base
        /// constructor leaves it null, and subclasses such as EntityStaticModel assign it.
        /// </summary>
        protected Entity_Data_Base iEntityData;
        public EntityBase_Data Base_Data = new EntityBase_Data();

        /// <summary>
        /// Each new entity draws a fresh GUID from the shared counter and records the latest game
        /// time; it has no parent until some entity's addChild takes it.
        /// </summary>
        public EntityBase(EntityBase.EntityTypeEnum aType) 
        {
            Base_Data.iType = aType;
            Base_Data.iGUID = this.getNextAvailableGUID();
            Parent = null;
            iCreationTime = Globals.LatestGameTime;
        }

        public virtual void Dispose()
        {
        }
        public EntityBase Parent
        {
            get { return iParent; }
            set { iParent = value; }
        }

        /// <summary>
        /// Sets Enabled here and, when aAlsoChildren is true, across the whole subtree depth-first;
        /// a disabled entity's children still get update calls, because update recurses before it
        /// checks Enabled.
        /// </summary>
        public void setEnabled(bool aEnabled, bool aAlsoChildren)
        {
            Base_Data.Enabled = aEnabled;
            if (aAlsoChildren)
            {
                for (int i = 0; i < iChildren.Count; i++)
                    iChildren[i].setEnabled(aEnabled, aAlsoChildren);
            }
        }
        /// <summary>
        /// Uses the same subtree pattern as setEnabled, applied to Visible.
        /// </summary>
        public void setVisible(bool aVisible, bool aAlsoChildren)
        {
            Base_Data.Visible = aVisible;
            if (aAlsoChildren)
            {
                for (int i = 0; i < iChildren.Count; i++)
                    iChildren[i].setVisible(aVisible, aAlsoChildren);
            }
        }

        public uint getNextAvailableGUID() { return ++iLargestKnownGUID; }
        public bool FlaggedForDelete { get { return iFlaggedForDelete; } }
        public object UserData
        {
            get { return iUserData; }
            set { iUserData = value; }
        }
        /// <summary>
        /// Indexes the name table by the enum value, which relies on the enum and the array staying
        /// in the same order.
        /// </summary>
        public string getTypeName()
        {
            return iTypeNameStrings[(int)Base_Data.Type];
        }
        /// <summary>
        /// Matching ignores case, so "staticmodel" yields StaticModel; a name that matches nothing
        /// returns Unknown instead of failing.
        /// </summary>
        public static EntityBase.EntityTypeEnum getTypeEnum(string aTypeName)
        {
            for (int i=0; i<(int)EntityBase.EntityTypeEnum.EntityTypeCount; i++)
            {
                if (aTypeName.ToUpperInvariant() == EntityBase.iTypeNameStrings[i].ToUpperInvariant())
                    return (EntityBase.EntityTypeEnum)i;
            }
            return EntityTypeEnum.Unknown;
        }

        /// <summary>
        /// Build up transformation matrix for this entity and its parent chain.
        /// </summary>
        public virtual Matrix getWorldTransform()
        {
            // Walks up to the root, which returns Identity; with no override anywhere in the
            // chain, the result for any entity is Identity.
            if (this.Parent == null)
                return Matrix.Identity;
            return this.Parent.getWorldTransform();
        }

        public static string getTypeName(EntityBase.EntityTypeEnum eType)
        {
            return EntityBase.iTypeNameStrings[(int)eType];
        }
        /// <summary>
        /// Uses a counter separate from GUIDs and shared by all prefixes: "Model" gives "Model
        /// [1]", then "Light" gives "Light [2]".
        /// </summary>
        public static string getNextUniqueLabel(string aPrefix)
        {
            EntityBase.sAutoEntityIDCounter++;
            return (aPrefix + " [" + sAutoEntityIDCounter.ToString() + "]");
        }

        /// <summary>
        /// Fill aResultList with entities of type aType. Type is checked in source list.
        /// </summary>
        public static void getEntitiesOfType<T>(List<EntityBase> aSourceList, EntityBase.EntityTypeEnum aType, List<T> aResultList) where T : EntityBase
        {
            // Checks only the given list and not descendants; if an entry has type aType but is
            // not a T, the cast throws InvalidCastException.
            for (int i = 0; i < aSourceList.Count; i++)
            {
                EntityBase item = aSourceList[i];
                if (item.Base_Data.Type == aType)
                {
                    T returnItem = (T)item;
                    aResultList.Add(returnItem);
                }
            }
        }

        /// <summary>
        /// Search for aRHS in this entity's parent chain.
        /// </summary>
        public bool isDescendantOf(EntityBase aRHS)
        {
            // Starts at the parent, so an entity is never its own descendant; the comparison is by
            // reference.
            for (EntityBase parentEntity = this.iParent; parentEntity != null; parentEntity = parentEntity.iParent)
            {
                if (ReferenceEquals(parentEntity, aRHS))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Recursively finds this entity or its children that match this search GUID.
        /// </summary>
        /// <param name="aSearchGUID">GUID of entity being searched for.</param>
        public EntityBase findDescendant(int aSearchGUID)
        {
            // Searches depth-first and tests this entity first; an entity flagged for delete is
            // never returned, but its children are still searched.
            if (this.Base_Data.GUID == aSearchGUID && !FlaggedForDelete)
            {
                return this;
            }

            for (int i = 0; i < iChildren.Count; i++)
            {
                EntityBase foundEntity = iChildren[i].findDescendant(aSearchGUID);
                if (foundEntity != null)
                {
                    return foundEntity;
                }
            }

            return null;
        }
        /// <summary>
        /// Collects matches in depth-first pre-order, excluding this entity itself and any entity
        /// flagged for delete.
        /// </summary>
        public void findDescendantsByUserTag(int aSearchTag, ref List<EntityBase> aResults)
        {
            for (int i = 0; i < iChildren.Count; i++)
            {
                if(iChildren[i].Base_Data.UserTag == aSearchTag && !iChildren[i].FlaggedForDelete)
                    aResults.Add(iChildren[i]);

                iChildren[i].findDescendantsByUserTag(aSearchTag, ref aResults);
            }
        }
        /// <summary>
        /// Uses the same traversal and exclusions as findDescendantsByUserTag, keyed on entity
        /// type.
        /// </summary>
        public void findDescendantsByType(EntityBase.EntityTypeEnum aType, ref List<EntityBase> aResults)
        {
            for (int i = 0; i < iChildren.Count; i++)
            {
                if (iChildren[i].Base_Data.Type == aType && !iChildren[i].FlaggedForDelete)
                    aResults.Add(iChildren[i]);

                iChildren[i].findDescendantsByType(aType, ref aResults);
            }
        }
        /// <summary>
        /// Recursively finds this entity or its children that match this search Label.
        /// </summary>
        /// <param name="aSearchLabel">Label of entity being searched for.</param>
        public EntityBase findDescendant(string aSearchLabel)
        {
            // An empty label never matches, so unlabelled entities cannot be found this way.
            if (aSearchLabel.Length == 0)
                return null;

            if (this.Base_Data.Label == aSearchLabel && !FlaggedForDelete)
            {
                return this;
            }

            for (int i = 0; i < iChildren.Count; i++)
            {
                EntityBase foundEntity = iChildren[i].findDescendant(aSearchLabel);
                if (foundEntity != null)
                {
                    return foundEntity;
                }
            }

            return null;
        }
        /// <summary>
        /// Counts every descendant but not this entity, and includes flagged ones. For example, a
        /// root with two children, one of which has three children, adds 3 and then 2, giving 5.
        /// </summary>
        public void countDescendants(ref int aCount)
        {
            for (int i = 0; i < iChildren.Count; i++)
                iChildren[i].countDescendants(ref aCount);
            aCount += iChildren.Count;
        }
        /// <summary>
        /// Unlike the find methods, this counts entities flagged for delete.
        /// </summary>
        public void countDescendantsOfType(EntityBase.EntityTypeEnum aType, ref int aEntityCount)
        {
            for (int i=0; i<iChildren.Count; i++)
            {
                if (iChildren[i].Base_Data.Type == aType)
                    aEntityCount++;
                iChildren[i].countDescendantsOfType(aType, ref aEntityCount);
            }
        }
        public List<EntityBase> Children { get { return iChildren; } }

        /// <summary>
        /// List.Remove drops only the first occurrence and does nothing if aChild is absent.
        /// </summary>
        private void removeChild(EntityBase aChild)
        {
            if(aChild != null)
                iChildren.Remove(aChild);
        }

        /// <summary>
        /// Adds an entity to list of children and sets its parent appropriately.
        /// This automatically handles removing aChild from its old parent.
        /// </summary>
        /// <param name="aChild">Entity to add to this entities children</param>
        public void addChild(EntityBase aChild)
        {
            // A null child is ignored.
            if (aChild != null)
            {
                if (aChild.iParent != null)
                {
                    // Unlinks the child from its old parent first, so an entity sits in at most
                    // one child list; adding it again to the same parent moves it to the end.
                    aChild.iParent.removeChild(aChild);
                    aChild.iParent = null;
                }

                // Add the new child
                iChildren.Add(aChild);
                aChild.Parent = this;
            }
        }

        /// <summary>
        /// Recursively calls delete for all children and grandchildren that are flagged for delete.
        /// The children delete functions are called first, then the parent delete is called.
        /// </summary>
        public void deleteFlaggedChildren()
        {
            // Recursion runs before the child's own flag is checked, so flagged grandchildren are
            // disposed and removed before their flagged parent.
            for (int i = 0; i < iChildren.Count; i++)
            {
                iChildren[i].deleteFlaggedChildren();

                if (iChildren[i].FlaggedForDelete == true)
                {
                    iChildren[i].Dispose();
                    this.removeChild(iChildren[i]);
                    // Removal shifts later children down one slot, so stepping i back makes the
                    // loop visit the child now at this index.
                    --i;
                }
            }
        }

        /// <summary>
        /// Recursively calls update for all children and grandchildren.
        /// Child updates are called before parent updates.
        /// </summary>
        public virtual void update(ref Matrix aWorldMatrix)
        {
            // The base passes the incoming matrix to children unchanged; EntityCameraRig passes
            // its camera matrix instead.
            for (int i = 0; i < iChildren.Count; i++)
                iChildren[i].update(ref aWorldMatrix);

            if (Base_Data.Enabled)
            {
                EventManager.update(Globals.ModifiedElapsedGameTimeMS);
                // A negative value is never counted down. With 20 ms left and 16 ms frames, it
                // goes to 4, then to -12, and the subtree is flagged on that second frame; removal
                // still waits for deleteFlaggedChildren.
                if (Base_Data.LifeTimeRemaining >= 0)
                {
                    Base_Data.LifeTimeRemaining -= Globals.ModifiedElapsedGameTimeMS;
                    if (Base_Data.LifeTimeRemaining < 0)
                        this.flagForDelete();
                }
            }
        }

        /// <summary>
        /// Recursively calls render for all children and grandchildren.
        /// Parent renders are called before their children.
        /// </summary>
        public virtual void render(ref Matrix aWorldMatrix)
        {
            // Only recurses; subclasses such as EntityStaticModel draw themselves and then call
            // this.
            for (int i = 0; i < iChildren.Count; i++)
                iChildren[i].render(ref aWorldMatrix);
        }

        /// <summary>
        /// Recursively call flagForDelete for this Entity and its children.
        /// Doesn't actually delete them, just flags them to be deleted.
        /// </summary>
        public void flagForDelete()
        {
            // The flag is never cleared here; the entity stays in the tree until its parent's
            // deleteFlaggedChildren runs.
            iFlaggedForDelete = true;

            int count = iChildren.Count;
            for (int i = 0; i < count; i++)
            {
                iChildren[i].flagForDelete();
            }
        }

        // TeltaNex.Events.IEntityEventReportTarget overrides
        public override void reportEvent(EntityBase aEntity, TeltaNex.Events.EventBase aEvent)
        {
            // A disabled entity ignores every event and does not forward it either.
            if (Base_Data.Enabled == false)
                return;

            if (aEvent.Type == EventBase.EventType.HideEvent)
            {
                this.Base_Data.Visible = false;
            }
            else if (aEvent.Type == EventBase.EventType.ShowEvent)
            {
                this.Base_Data.Visible = true;
            }
            else if (aEvent.Type == EventBase.EventType.DeleteEvent)
            {
                this.flagForDelete();
            }

            // Forwards the event after local handling, with this entity as sender, so a delete
            // event arrives with the entity already flagged.
            if(EventReportTarget != null)
                EventReportTarget.reportEvent(this, aEvent);
        }

        // TeltaNex.Events.IEntityEventReportTarget overrides
        public override bool isEventQueuePaused()
        {
            // Disabled entities report their event queue as paused.
            return !Base_Data.Enabled;
        }

        //================================================================================
        // XML
        //================================================================================
        public static bool saveHierarchyToFile(EntityBase aRootEntity, string aFilePath)
        {
            // Writes indented UTF-16 XML; the result is always true, so any failure shows up only
            // as an exception.
            XmlTextWriter writer = new XmlTextWriter(aFilePath, System.Text.Encoding.Unicode);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteComment("Evnezo entity hierarchy. (c) Evnezo Ltd 2009. All rights reserved.");
            // The loader checks this root's prefixed name, so the prefix and local name must stay
            // as they are.
            writer.WriteStartElement("Evnezo", "SceneHierarchy", "TeltaNex");

            aRootEntity.write(writer);

            writer.WriteEndElement();
            writer.WriteEndDocument();

            writer.Close();
            return true;
        }
        private void writeChildren(XmlTextWriter aWriter)
        {
            // Leaf entities write no Children element at all.
            if (iChildren.Count == 0)
                return;

            aWriter.WriteStartElement("Children");

            for (int i = 0; i < iChildren.Count; i++)
            {
                iChildren[i].write(aWriter);
            }

            aWriter.WriteEndElement();
        }
        private void write(XmlTextWriter aWriter)
        {
            // A SceneGraph entity writes nothing of its own; its children are written in its
            // place, so loading attaches them directly to the given root.
            if (Base_Data.Type == EntityTypeEnum.SceneGraph)
            {
                for (int i = 0; i < iChildren.Count; i++)
                {
                    iChildren[i].write(aWriter);
                }
            }
            else
            {
                // Readers depend on this order: base data, then Settings, then Children.
                Base_Data.write(aWriter);
                aWriter.WriteStartElement("Settings");

                this.writeSettings(aWriter);

                aWriter.WriteEndElement();
                writeChildren(aWriter);
            }
        }

        public virtual void writeSettings(XmlTextWriter aWriter)
        {
            if (iEntityData != null)
                iEntityData.write(aWriter);
        }
        public virtual void readSettings(XmlTextReader aReader)
        {
            // Precondition: the reader must be on the Settings element or this throws. Afterwards
            // the reader is moved past the closing tag for the caller.
            if (aReader.Name.ToUpperInvariant() != "SETTINGS")
                throw (new Exception("Read error"));
            aReader.Read(); aReader.MoveToContent(); //move off settings tag

            iEntityData.read(aReader);

            aReader.Read(); aReader.MoveToContent(); //move off settings tag
        }

        /// <summary>
        /// Loads in entities from a file into aRootEntity.
        /// </summary>
        public static EntityBase loadHierarchyFromFile(EntityBase aRootEntity, string aFilePath)
        {
            // Returns null if no stream was produced; otherwise returns the first top-level entity
            // read.
            MemoryStream lMemStream = null;
            loadHierarchyToMemory(aFilePath, out lMemStream);

            if (lMemStream == null)
                return null;

            return EntityBase.loadHierarchyFromMemStream(aRootEntity, lMemStream);
        }

        public static void loadHierarchyToMemory(string aFilePath, out MemoryStream aMemStream)
        {
            // Reads the file as text and re-encodes it as UTF-16 bytes, the same encoding
            // saveHierarchyToFile writes.
            StreamReader sr = new StreamReader(aFilePath);
            string content = sr.ReadToEnd();
            sr.Close();

            System.Text.UnicodeEncoding encoding = new System.Text.UnicodeEncoding();
            aMemStream = new MemoryStream(encoding.GetBytes(content));
        }
        public static EntityBase loadHierarchyFromMemStream(EntityBase aRootEntity, MemoryStream aMemStream)
        {
            EntityBase firstEntity = null;

            // Rewinds the stream so a stream that was already read is parsed from the start.
            aMemStream.Seek(0, System.IO.SeekOrigin.Begin);

            XmlTextReader reader = new XmlTextReader(aMemStream);
            // With no resolver, external resources the file references are not fetched.
            reader.XmlResolver = null;
            reader.Read();
            reader.MoveToContent();

            // Name is the qualified name, so a file whose root uses another prefix is rejected
            // even with the same namespace.
            if (reader.Name != "Evnezo:SceneHierarchy")
                throw (new Exception("Not a valid Evnezo Scene Hierarchy."));

            reader.Read();
            reader.MoveToContent();
            // Runs until the root's end tag or an empty name at end of input; EntityFactory.create
            // is the only thing moving the reader forward between passes.
            while ((reader.Name != "") && (reader.NodeType != XmlNodeType.EndElement))
            {
                EntityBase childEntity = EntityFactory.create(reader);

                if (firstEntity == null)
                {
                    firstEntity = childEntity;

                    //assumes first child of root element is an EntitySceneGraph.
                    //parent code should check for this and provide some robustness for non-graph parents.
                }

                // A null from the factory is not attached and does not become firstEntity, so the
                // next non-null entity takes that role.
                if (childEntity != null)
                    aRootEntity.addChild(childEntity);
            }

            reader.Close();
            return firstEntity;
        }
    }
}
