/*
 * Reference grid entity whose data object is created in the constructor. render draws the data's
 * RefGrid with the incoming world matrix only when reference grids are enabled in the current
 * render options and the entity is visible, then passes on to the base render.
 */
using System;

using Microsoft.Xna.Framework;
using TeltaNex.Core;
using TeltaNex.Events;

namespace TeltaNex.Entities
{
    public class EntityReferenceGrid : EntityBase
    {
        public EntityReferenceGrid() : base( EntityTypeEnum.ReferenceGrid )
        {
            iEntityData = new EntityReferenceGrid_Data();
        }
        public EntityReferenceGrid_Data Data
        {
            get
            {
                return (EntityReferenceGrid_Data)iEntityData;
            }
        }
        public override void update(ref Matrix aWorldMatrix)
        {
            base.update(ref aWorldMatrix);
        }
        public override void render(ref Microsoft.Xna.Framework.Matrix aWorldMatrix)
        {
            if (Globals.CurrentRenderOptions.iRenderEntityType[(int)Base_Data.Type] && Base_Data.Visible)
            {
                Data.RefGrid.render(aWorldMatrix);
            }
            base.render(ref aWorldMatrix);
        }
    }
}
