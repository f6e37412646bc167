/*
 * Hosts drawing windows in the ImageGrid panel of a WPF user control. Windows that are UIElements
 * are added to or removed from the grid's children, and any other window is ignored.
 */
using System.Windows.Controls;
using NovelImageInterface;

namespace NovelQcSPECTSysSpatialResolutionActivity
{
    /// <summary>
    /// FrameView.xaml 的交互逻辑
    /// </summary>
    public partial class FrameView : UserControl, INovelDrawingWndContainer
    {
        public FrameView()
        {
            InitializeComponent();
        }
        public void AddDrawingWnd(INovelGeneralDrawingWnd drawingWnd)
        {
            if (drawingWnd is System.Windows.UIElement element)
            {
                // The null-conditional operators turn the call into a no-op while ImageGrid or its
                // Children is null.
                ImageGrid?.Children?.Add(element);
            }
        }
        public void RemoveDrawingWnd(INovelGeneralDrawingWnd drawingWnd)
        {
            if (drawingWnd is System.Windows.UIElement element)
            {
                ImageGrid?.Children?.Remove(element);
            }
        }
    }
}
