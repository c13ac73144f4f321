// Stand-in for GongSolutions.Wpf.DragDrop.IDropTarget: the handler a drop target hands its drags to.
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        /// <summary>Called while a drag moves over the target: set Effects (and DropTargetAdorner) to accept it.</summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>Called when the dragged data is dropped on the target.</summary>
        void Drop(IDropInfo dropInfo);
    }
}
