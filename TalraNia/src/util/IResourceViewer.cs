/*
 * Contract for resources that report a show probability and a render size, and that can load their
 * memory or release it.
 */
using System.Windows;

namespace TalraNia.util
{
    public interface IResourceViewer
    {
        double ProbabilityShow { get; }
        Size RenderSizeResource { get; }
        void UnloadResourceMem();
        void LoadResourceMem();
    }
}
