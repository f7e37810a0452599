/*
 * Declares a public class in the core namespace with no members.
 */
using Microsoft.Xna.Framework;

namespace TeltaNex.Core
{
    public class FarseerUtils
    {

    }
}
