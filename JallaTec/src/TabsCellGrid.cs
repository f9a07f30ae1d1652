namespace JallaTec
{
    /// <summary>
    /// Stand-in for a cell kind of another version (a grid of tabs) that GestureGridMagazine opens
    /// on tap. Nothing in this version makes one, so the cast there always gives null.
    /// </summary>
    public class TabsCellGrid
    {
    }
}
