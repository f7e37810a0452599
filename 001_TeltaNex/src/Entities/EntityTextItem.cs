using System;
using TeltaNex.Core;
using Microsoft.Xna.Framework;
using TeltaNex.Entities;

namespace TeltaNex.Entities
{
    /// <summary>
    /// A text item drawn at its screen quad's position
    /// </summary>
    public class EntityTextItem : EntityBase
    {
        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public EntityTextItem()
            : base(EntityBase.EntityTypeEnum.TextItem)
        {
            iEntityData = new EntityTextItem_Data();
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
        /// Access this entity's Data
        /// </summary>
        public EntityTextItem_Data Data
        {
            get
            {
                return (EntityTextItem_Data)iEntityData;
            }
        }

        /// <summary>
        /// Update this entity
        /// </summary>
        /// <param name="aWorldMatrix">WorldMatrix</param>
        public override void update(ref Matrix aWorldMatrix)
        {
            
            base.update(ref aWorldMatrix);
        }

        /// <summary>
        /// Render this entity
        /// </summary>
        /// <param name="aWorldMatrix">World transformation matrix</param>
        public override void render(ref Matrix aWorldMatrix)
        {
            // Global switch for all text items; children still render when false.
            if (RenderInstances)
            {
                if (Globals.CurrentRenderOptions.iRenderEntityType[(int)Base_Data.Type] == true && Base_Data.Visible == true)
                {
                    // Text is placed at the screen quad's position converted to viewport
                    // coordinates, ignoring the world matrix passed in.
                    Data.ScreenQuad.AbsolutePosition.toViewportPosition(ref iVPPos);
                    Utils.drawText(Data.Text, Data.Font, iVPPos, Data.Colour);
                }
            }
             
            base.render(ref aWorldMatrix);
        }
        /// <summary>
        /// Reused each render to avoid allocating a new vector.
        /// </summary>
        Vector2 iVPPos;
        public static bool RenderInstances = true;
        #endregion
    }

}
