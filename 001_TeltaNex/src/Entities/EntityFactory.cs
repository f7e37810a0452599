using System.Xml;

namespace TeltaNex.Entities
{
    /// <summary>
    /// Builds entities: in code (create&lt;T&gt;) or from a scene-hierarchy XML stream, one entity
    /// record (EntityBaseData, Settings, optional Children) per create(XmlTextReader) call.
    /// </summary>
    public class EntityFactory
    {
        #region Creation in code
        public static T create<T>() where T : EntityBase, new()
        {
            return new T();
        }

        public static T create<T>(string aLabel) where T : EntityBase, new()
        {
            T lEntity = new T();
            lEntity.Base_Data.Label = aLabel;
            return lEntity;
        }

        /// <summary>
        /// Makes a new, empty entity for EntityAssembler: a plain Group.
        /// </summary>
        public EntityBase createEntity()
        {
            return new EntityGroup();
        }

        /// <summary>
        /// The class for each entity type loadable from a file; null for Unknown, Backdrop and
        /// LightningBolt (no class), Ribbon (no parameterless constructor), and SceneGraph and
        /// CameraRig (no data in a file: the writer flattens scene graphs, a rig's camera needs
        /// the graphics device; the game makes both in code).
        /// </summary>
        private static EntityBase createOfType(EntityBase.EntityTypeEnum aType)
        {
            switch (aType)
            {
                case EntityBase.EntityTypeEnum.Transform3D:     return new Entity3DTransform();
                case EntityBase.EntityTypeEnum.Group:           return new EntityGroup();
                case EntityBase.EntityTypeEnum.Spline:          return new EntitySpline();
                case EntityBase.EntityTypeEnum.StaticModel:     return new EntityStaticModel();
                case EntityBase.EntityTypeEnum.ScreenQuad:      return new EntityScreenQuad();
                case EntityBase.EntityTypeEnum.SplineWalker:    return new EntitySplineWalker();
                case EntityBase.EntityTypeEnum.FarseerBody:     return new EntityFarseerBody();
                case EntityBase.EntityTypeEnum.FarseerGeometry: return new EntityFarseerGeometry();
                case EntityBase.EntityTypeEnum.ReferenceGrid:   return new EntityReferenceGrid();
                case EntityBase.EntityTypeEnum.PushButton:      return new EntityPushButton();
                case EntityBase.EntityTypeEnum.TextItem:        return new EntityTextItem();
                case EntityBase.EntityTypeEnum.ParticleEmitter: return new EntityParticleEmitter();
                default:                                        return null;
            }
        }
        #endregion

        #region Creation from XML
        /// <summary>
        /// Reads one entity record and its subtree. On entry the reader is on the record's
        /// EntityBaseData element; on return it is on the next content node after the record (the
        /// next sibling's EntityBaseData, the parent's &lt;/Children&gt;, the root's end tag, or
        /// EOF), so the callers' loops advance. Returns null, after consuming the record and its
        /// children, for a type createOfType cannot make, or for a stray element that is not an
        /// EntityBaseData. Physics geometries end up built on their parent bodies.
        /// </summary>
        public static EntityBase create(XmlTextReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToUpperInvariant() != "ENTITYBASEDATA")
            {
                // Not an entity record: step over the whole element so the caller's loop moves on.
                aReader.Skip();
                aReader.MoveToContent();
                return null;
            }

            EntityBase_Data lBaseData = EntityBase_Data.create(aReader);
            skipCurrentElement(aReader);

            EntityBase lEntity = createOfType(lBaseData.Type);
            if (lEntity != null)
                lEntity.Base_Data.set(lBaseData);

            // Settings
            if (aReader.NodeType == XmlNodeType.Element && aReader.Name.ToUpperInvariant() == "SETTINGS")
            {
                if (lEntity != null)
                    lEntity.readSettings(aReader);
                else
                    skipCurrentElement(aReader);
            }

            // Children
            if (aReader.NodeType == XmlNodeType.Element && aReader.Name.ToUpperInvariant() == "CHILDREN")
            {
                if (lEntity == null || aReader.IsEmptyElement)
                {
                    // Children of an entity that is not loaded are dropped with it.
                    skipCurrentElement(aReader);
                }
                else
                {
                    aReader.Read();
                    aReader.MoveToContent();
                    while ((aReader.Name != "") && (aReader.NodeType != XmlNodeType.EndElement))
                    {
                        EntityBase lChild = create(aReader);
                        if (lChild != null)
                        {
                            lEntity.addChild(lChild);
                            // A geometry's Geom can only be built once it hangs on its body.
                            if (lChild is EntityFarseerGeometry && lEntity is EntityFarseerBody)
                                ((EntityFarseerGeometry)lChild).forceRebuild();
                        }
                    }
                    // Off </Children>.
                    if (aReader.NodeType == XmlNodeType.EndElement)
                    {
                        aReader.Read();
                        aReader.MoveToContent();
                    }
                }
            }

            return lEntity;
        }

        /// <summary>
        /// Moves from the current element (or one of its attributes) to the content node after
        /// its end.
        /// </summary>
        private static void skipCurrentElement(XmlTextReader aReader)
        {
            aReader.MoveToElement();
            aReader.Skip();
            aReader.MoveToContent();
        }
        #endregion
    }
}
