/*
 * Loads a Model through the content manager and draws it, casting every mesh effect to
 * BasicEffect. Each render recomputes absolute bone transforms, sets each effect's world matrix to
 * its mesh's parent-bone transform times the given matrix, and copies the global view and
 * projection matrices into the effects only when they differ from those seen on the previous
 * render of this instance. Lighting is set up once, on the first render, and stays on the effect
 * objects afterwards.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace TeltaNex.Core
{
    public class BasicModel
    {
        private Matrix[] iBoneTransforms;
        private Model iModel;
        public Model Model
        {
            get { return iModel; }
        }
        private bool iFirstRender = true;

        /// <summary>
        /// View and projection matrices recorded at the end of the previous render; the effects are
        /// only given new matrices when the globals differ from these.
        /// </summary>
        private Matrix iPrevViewMatrix = new Matrix();
        private Matrix iPrevProjMatrix = new Matrix();

        public BasicModel(ContentManager aContentManager, string aResourceName)
        {
            iModel = aContentManager.Load<Model>(aResourceName);
        }

        /// <summary>
        /// Static, so every BasicModel applies the same ambient colour and light direction.
        /// </summary>
        private static Vector3 iAmbientLightColour = new Vector3(0.5f, 0.5f, 0.5f);
        private static Vector3 iLight0Direction = new Vector3(0.0f, -0.2f, -0.6f);

        public void render(ref Matrix aTransformMatrix)
        {
            // The bone array is allocated on the first call and again only if the model's bone
            // count no longer matches.
            if ((iBoneTransforms == null) || (iBoneTransforms.Length != iModel.Bones.Count))
            {
                iBoneTransforms = new Matrix[iModel.Bones.Count];
            }

            // Absolute transforms already combine each bone with its parent chain, so a mesh needs
            // only its parent bone's entry.
            iModel.CopyAbsoluteBoneTransformsTo(iBoneTransforms);

            for (int lMeshIndex = 0; lMeshIndex < iModel.Meshes.Count; lMeshIndex++)
            {
                // Use basic effect lighting parameters and various camera parameters...
                for (int lEffectIndex = 0; lEffectIndex < iModel.Meshes[lMeshIndex].Effects.Count; lEffectIndex++)
                {
                    // Lighting is applied only on the first render; the values stay on the
                    // effects, so later calls skip this work.
                    if (iFirstRender)
                    {
                        ((BasicEffect)iModel.Meshes[lMeshIndex].Effects[lEffectIndex]).EnableDefaultLighting();
                        ((BasicEffect)iModel.Meshes[lMeshIndex].Effects[lEffectIndex]).AmbientLightColor = iAmbientLightColour;

                        ((BasicEffect)iModel.Meshes[lMeshIndex].Effects[lEffectIndex]).DirectionalLight0.Direction = iLight0Direction;

                        ((BasicEffect)iModel.Meshes[lMeshIndex].Effects[lEffectIndex]).PreferPerPixelLighting = true;
                    }

                    ((BasicEffect)iModel.Meshes[lMeshIndex].Effects[lEffectIndex]).World
                        = iBoneTransforms[iModel.Meshes[lMeshIndex].ParentBone.Index] * aTransformMatrix;
                    // The comparison is with the value from the previous render, not the one just
                    // written, so every effect of every mesh on this call gets the same answer.
                    if (Globals.CurrentRenderOptions.iViewMatrix != iPrevViewMatrix)
                    {
                        ((BasicEffect)iModel.Meshes[lMeshIndex].Effects[lEffectIndex]).View = Globals.CurrentRenderOptions.iViewMatrix;
                    }

                    if (Globals.CurrentRenderOptions.iProjectionMatrix != iPrevProjMatrix)
                    {
                        ((BasicEffect)iModel.Meshes[lMeshIndex].Effects[lEffectIndex]).Projection = Globals.CurrentRenderOptions.iProjectionMatrix;
                    }
                }

                iModel.Meshes[lMeshIndex].Draw();
            }

            // The remembered matrices are updated only after all meshes are drawn; updating them
            // inside the loop would make only the first effect receive a changed matrix.
            if (Globals.CurrentRenderOptions.iViewMatrix != iPrevViewMatrix)
            {
                iPrevViewMatrix = Globals.CurrentRenderOptions.iViewMatrix;
            }

            if (Globals.CurrentRenderOptions.iProjectionMatrix != iPrevProjMatrix)
            {
                iPrevProjMatrix = Globals.CurrentRenderOptions.iProjectionMatrix;
            }

            // Cleared after the loop so every effect of every mesh gets its lighting on the first
            // render.
            if (iFirstRender)
            {
                iFirstRender = false;
            }

        }
    }
}
