// Stand-in for GongSolutions.Wpf.DragDrop.IDragSource: the handler a drag source hands its drags to.
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        /// <summary>Called when a drag starts from the source: the handler may change the dragged Data.</summary>
        void StartDrag(IDragInfo dragInfo);

        /// <summary>Called after a drop target took the drag (with the target's drop information).</summary>
        void Dropped(IDropInfo dropInfo);

        /// <summary>Called when the drag ended with no drop.</summary>
        void DragCancelled();
    }
}
