/*
 * Entity that feeds its world position into a Ribbon trail and draws it. update passes only the X
 * and Y of the world translation, and only when the entity is enabled and neither the game nor
 * every ribbon (the static AllPaused) is paused. render draws when ribbons are enabled in the
 * render options, which CoreController does only in endRender, and the entity is visible.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Core;
using TeltaNex.Events;
using TeltaNex.Core.SpecialEffects;
namespace TeltaNex.Entities
{
    public class EntityRibbon : EntityBase
    {
        static private bool iAllPaused;
        static public bool AllPaused
        {
            get
            {
                return iAllPaused;
            }
            set
            {
                iAllPaused = value;
            }
        }

        private Ribbon iRibbon;
        private Vector2 iTempPos = new Vector2();

        public EntityRibbon( float aWidth, uint aMaxSegments, string aTextureName) : base(EntityBase.EntityTypeEnum.Ribbon)
        {
            iRibbon = new Ribbon( aWidth, aMaxSegments, 1, aTextureName);
        }

        public override void update(ref Matrix aWorldMatrix)
        {
            if( Base_Data.Enabled && !Globals.GamePaused && !iAllPaused)
            {
                iTempPos.X = aWorldMatrix.Translation.X;
                iTempPos.Y = aWorldMatrix.Translation.Y;
                iRibbon.update(iTempPos);
            }
            base.update(ref aWorldMatrix);
        }
        public override void render(ref Matrix aWorldMatrix)
        {
            if (Globals.CurrentRenderOptions.iRenderEntityType[(int)Base_Data.Type] && Base_Data.Visible)
            {
                iRibbon.render();
            }

            base.render(ref aWorldMatrix);
        }
    }
}
