using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Core;

namespace TeltaNex.Entities
{
    /// <summary>
    /// A ScreenQuad to be used in the game
    /// </summary>
    public class EntityScreenQuad : EntityBase
    {
        /// <summary>
        /// Shared by all screen quads; false suppresses drawing of every instance but children
        /// still render.
        /// </summary>
        public static bool RenderInstances = true;

        #region Constructor
        public EntityScreenQuad()
            : base(EntityBase.EntityTypeEnum.ScreenQuad)
        {
            iEntityData = new EntityScreenQuad_Data();
            // Every new quad starts with the default texture until one is set.
            Data.ScreenQuad.setTexture("Textures/Default", true);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clean-up
        /// </summary>
        public override void Dispose()
        {
            Data.ScreenQuad.dispose();
            base.Dispose();
        }        

        /// <summary>
        /// Access this entity's data
        /// </summary>
        public EntityScreenQuad_Data Data
        {
            get
            {
                return (EntityScreenQuad_Data)iEntityData;
            }
        }

        /// <summary>
        /// Update this entity
        /// </summary>
        /// <param name="aWorldMatrix">Combined world transformation matrix</param>
        public override void update(ref Matrix aWorldMatrix)
        {
            base.update(ref aWorldMatrix);
        }

        /// <summary>
        /// Render this entity
        /// </summary>
        /// <param name="aWorldMatrix">Combined WorldMatrix</param>
        public override void render(ref Matrix aWorldMatrix)
        {
            if (RenderInstances)
            {
                // Drawn only when its entity type is enabled in the current render options and the
                // entity itself is visible.
                if (Globals.CurrentRenderOptions.iRenderEntityType[(int)Base_Data.Type] == true && Base_Data.Visible == true)
                {
                    Data.ScreenQuad.render(aWorldMatrix);
                }
            }
            // Children render regardless of whether this quad was drawn.
            base.render(ref aWorldMatrix);
        }
        #endregion
    }
}
