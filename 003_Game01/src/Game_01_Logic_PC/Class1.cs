namespace Game_01_Logic_PC
{
    /// <summary>
    /// This class has no members and is not used by the code shown.
    /// </summary>
    public class Class1
    {
    }
}
