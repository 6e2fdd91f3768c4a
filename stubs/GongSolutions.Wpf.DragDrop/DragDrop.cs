// Stands in for the GongSolutions.Wpf.DragDrop library and holds only the members the app uses:
// attached properties that make a list a drag source (an item dragged with the left mouse button)
// and a drop target (asks its DropHandler while dragging and on the drop).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        // One mouse, so one drag at a time.
        private static object _dragItem;
        private static Point _dragStart;
        private static Adorner _adorner;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSourceMouseDown;
            element.PreviewMouseMove -= DragSourceMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSourceMouseDown;
                element.PreviewMouseMove += DragSourceMouseMove;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragOver -= DropTargetDragOver;
            element.PreviewDrop -= DropTargetDrop;
            element.PreviewDragLeave -= DropTargetDragLeave;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += DropTargetDragOver;
                element.PreviewDrop += DropTargetDrop;
                element.PreviewDragLeave += DropTargetDragLeave;
            }
        }

        private static void DragSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragItem = ItemAt(sender, e.OriginalSource, out _);
            _dragStart = e.GetPosition((IInputElement)sender);
        }

        private static void DragSourceMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragItem == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Vector moved = e.GetPosition((IInputElement)sender) - _dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            object item = _dragItem;
            _dragItem = null;
            System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(DataFormat, item), DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
        }

        private static void DropTargetDragOver(object sender, DragEventArgs e)
        {
            IDropInfo dropInfo = AskHandler(sender, e, out UIElement container);
            ShowAdorner(dropInfo.Effects == DragDropEffects.None ? null : dropInfo.DropTargetAdorner, container);
            e.Handled = true;
        }

        private static void DropTargetDrop(object sender, DragEventArgs e)
        {
            ShowAdorner(null, null);
            IDropInfo dropInfo = AskHandler(sender, e, out _);
            if (dropInfo.Effects != DragDropEffects.None)
            {
                GetDropHandler((UIElement)sender)?.Drop(dropInfo);
            }

            e.Handled = true;
        }

        private static void DropTargetDragLeave(object sender, DragEventArgs e)
        {
            ShowAdorner(null, null);
        }

        /// <summary>
        /// Lets the handler decide on the item under the mouse; the answer becomes the drag's
        /// effect, limited to what the source allows.
        /// </summary>
        private static IDropInfo AskHandler(object sender, DragEventArgs e, out UIElement container)
        {
            var dropInfo = new DropInfo(e.Data.GetData(DataFormat), ItemAt(sender, e.OriginalSource, out container));
            GetDropHandler((UIElement)sender)?.DragOver(dropInfo);
            e.Effects = dropInfo.Effects & e.AllowedEffects;
            return dropInfo;
        }

        /// <summary>
        /// The item of the list whose container holds the element, or null.
        /// </summary>
        private static object ItemAt(object list, object element, out UIElement container)
        {
            container = null;
            if (list is not ItemsControl itemsControl || element is not DependencyObject child)
            {
                return null;
            }

            container = ItemsControl.ContainerFromElement(itemsControl, child) as UIElement;
            return container == null ? null : itemsControl.ItemContainerGenerator.ItemFromContainer(container);
        }

        private static void ShowAdorner(Type adornerType, UIElement container)
        {
            if (_adorner != null && (_adorner.AdornedElement != container || _adorner.GetType() != adornerType))
            {
                AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
                _adorner = null;
            }

            if (_adorner == null && adornerType != null && container != null && AdornerLayer.GetAdornerLayer(container) is AdornerLayer layer)
            {
                _adorner = (Adorner)Activator.CreateInstance(adornerType, container);
                layer.Add(_adorner);
            }
        }
    }
}
