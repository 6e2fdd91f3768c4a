// Stands in for the GongSolutions.Wpf.DragDrop library and holds only the members the app uses: the
// handler that a drop target calls while items are dragged over it and when they are dropped.
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        /// <summary>
        /// Sets Effects (None refuses the drop) and optionally DropTargetAdorner.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }
}
