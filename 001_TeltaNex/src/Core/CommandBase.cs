/*
 * Abstract base requiring subclasses to implement execute and undo.
 */
namespace TeltaNex.Core
{
    public abstract class CommandBase
    {
        public abstract void execute();
        public abstract void undo();
    }
}
