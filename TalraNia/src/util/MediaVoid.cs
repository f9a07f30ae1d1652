namespace TalraNia.util
{
    /// <summary>
    /// No media: it draws nothing. MediaShow shows it in place of null, which clears the display.
    /// </summary>
    public class MediaVoid : MediaBase
    {
    }
}
