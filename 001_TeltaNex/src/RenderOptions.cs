/*
 * View and projection matrices, a device, and a per-entity-type enable flag indexed by
 * EntityTypeEnum, all false initially.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Entities;

namespace TeltaNex
{
    public class RenderOptions
    {
        public Matrix iViewMatrix;
        public Matrix iProjectionMatrix;
        public GraphicsDevice iDevice;
        public bool[] iRenderEntityType = new bool[(int)EntityBase.EntityTypeEnum.EntityTypeCount];
    }
}
