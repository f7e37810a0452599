/*
 * Acts as the root entity, with an identity world transform. On each update it first updates its
 * own default camera rig, but only while enabled, then runs the base update.
 */
using Microsoft.Xna.Framework;
using TeltaNex;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Core;
using TeltaNex.Util;
using TeltaNex.Events;

namespace TeltaNex.Entities
{
    public class EntitySceneGraph : EntityBase
    {
        public EntityCameraRig iDefaultCameraRig = new EntityCameraRig();

        public EntitySceneGraph()
            : base(EntityTypeEnum.SceneGraph)
        {
        }
        public override Matrix getWorldTransform()
        {
            return Matrix.Identity;
        }
        public override void update(ref Matrix aWorldMatrix)
        {
            if (Base_Data.Enabled)
            {
                iDefaultCameraRig.update(ref aWorldMatrix);
            }
            base.update(ref aWorldMatrix);
        }
    }
}
