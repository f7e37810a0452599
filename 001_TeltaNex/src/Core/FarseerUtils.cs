using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Collision;

namespace TeltaNex.Core
{
    /// <summary>
    /// Empty holder type.
    /// </summary>
    public class FarseerUtils
    {

    }
}
