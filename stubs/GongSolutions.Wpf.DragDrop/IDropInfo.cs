// Stands in for the GongSolutions.Wpf.DragDrop library and holds only the members the app uses:
// what is dragged, onto which item, and the handler's answer.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        /// <summary>
        /// The dragged item, or null when the data does not come from a drag source list.
        /// </summary>
        object Data { get; }

        /// <summary>
        /// The item under the mouse in the drop target list, or null.
        /// </summary>
        object TargetItem { get; }

        /// <summary>
        /// Type of the adorner drawn on the target item (see DropTargetAdorners), or null.
        /// </summary>
        Type DropTargetAdorner { get; set; }

        DragDropEffects Effects { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public DropInfo(object data, object targetItem)
        {
            Data = data;
            TargetItem = targetItem;
        }

        public object Data { get; }
        public object TargetItem { get; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; } = DragDropEffects.None;
    }
}
