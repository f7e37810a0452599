namespace Game_01_Logic_PC
{
    /// <summary>
    /// This class has no members and no code uses it; Game1.cs only imports its namespace.
    /// </summary>
    public class Class1
    {
    }
}
