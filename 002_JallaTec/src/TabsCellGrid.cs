namespace JallaTec
{
    /// <summary>
    /// A cell kind (a grid of tabs) that GestureGridMagazine opens on tap. Nothing in this program
    /// makes one, so the cast there always gives null.
    /// </summary>
    public class TabsCellGrid
    {
    }
}
