/*
 * Keeps a row or an arc of textured screen quads whose number matches the counter's Value, one
 * quad per unit. Each constructor stores the layout, adds one shared group entity under the given
 * parent and calls updateDisplay once. After that, each updateDisplay call either appends quads
 * past the current count or deletes the surplus from the end. Quads already on screen are never
 * moved or rebuilt.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TeltaNex.Entities;
using TeltaNex.Core;

namespace Game_01
{
    public class GameplayCounterScreenQuads : GameplayCounterBase
    {
        public enum GameplayCounterScreenQuadType
        {
            GameplayCounterScreenQuadLinear,
            GameplayCounterScreenQuadRadial,
        }
        /// <summary>
        /// The offset constructor leaves this at its default, the first member, Linear. Only the
        /// radial constructor sets it.
        /// </summary>
        private GameplayCounterScreenQuadType iType;
        private string iTextureName = "";
        private Vector2 iOrigin = new Vector2();
        private Vector2 iOffset = new Vector2();
        private float iRadius = 5;
        private float iStrideAngle = 10;

        private EntityGroup iQuadGroup = new EntityGroup();
        private List<EntityScreenQuad> iScreenQuads = new List<EntityScreenQuad>();

        public GameplayCounterScreenQuads(string aTextureName, Vector2 aOrigin, Vector2 aOffset, EntityBase aParentEntity)
        {
            iTextureName = aTextureName;
            iOrigin = aOrigin;
            iOffset = aOffset;
            aParentEntity.addChild(iQuadGroup);
            updateDisplay();
        }

        public GameplayCounterScreenQuads(string aTextureName, Vector2 aOrigin, float aRadius, float aStrideAngle, EntityBase aParentEntity)
        {
            iType = GameplayCounterScreenQuads.GameplayCounterScreenQuadType.GameplayCounterScreenQuadRadial;
            iTextureName = aTextureName;
            iOrigin = aOrigin;
            iRadius = aRadius;
            // For example, a stride of 10 degrees becomes about 0.1745 radians between
            // neighbouring quads.
            iStrideAngle = (float)((aStrideAngle / 180) * Math.PI); // degrees to radians
            aParentEntity.addChild(iQuadGroup);
            updateDisplay();
        }

        public override void updateDisplay()
        {
            if (Value > iScreenQuads.Count)
            {
                int count = iScreenQuads.Count;
                for (int i = count; i < Value; i++)
                {
                    Vector2 lPosition = new Vector2();
                    if (iType == GameplayCounterScreenQuads.GameplayCounterScreenQuadType.GameplayCounterScreenQuadLinear)
                    {
                        // Linear layout puts quad i at i offsets from the origin. For example,
                        // origin (10,20) with offset (30,0) puts i = 2 at (70,20).
                        lPosition = iOrigin + (iOffset * i);
                    }
                    else
                    {
                        // Radial layout puts quad 0 at radius above the origin, since sin 0 = 0
                        // and cos 0 = 1. Each later quad steps by the stride angle toward smaller
                        // X. With radius 5 and 10 degrees, quad 1 lands near (origin.X - 0.87,
                        // origin.Y - 4.92).
                        lPosition.X = iOrigin.X - (float)(iRadius * Math.Sin(iStrideAngle * i));
                        lPosition.Y = iOrigin.Y - (float)(iRadius * Math.Cos(iStrideAngle * i));
                    }

                    EntityScreenQuad entity = new EntityScreenQuad();
                    entity.Data.ScreenQuad.setTexture(iTextureName, true);
                    entity.Data.ScreenQuad.Position.set(lPosition);
                    iQuadGroup.addChild(entity);
                    iScreenQuads.Add(entity);
                }
            }
            else if (Value < iScreenQuads.Count)
            {
                int count = iScreenQuads.Count;
                // Walking down from the last index means RemoveAt never shifts an index still to
                // be visited. The i >= 0 check keeps a negative Value from reaching below the
                // first quad.
                for (int i = (count - 1); i >= Value ; i--)
                {
                    if (i >= 0)
                    {
                        iScreenQuads[i].flagForDelete();
                        iScreenQuads.RemoveAt(i);
                    }
                }
            }
        }
    }
}
