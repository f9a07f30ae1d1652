// Stand-in: Flash (.swf) files have no player in this program, so a Flash resource loads as an
// empty media that draws nothing, as MediaVoid does; the README names it.
namespace TalraNia.util
{
    public class MediaSwf : MediaBase
    {
    }
}
