// Stand-in for the platform library NovelImageWindowNS, the image viewer, which is a renderer: its views keep
// the images and controllers they are given and lay out their drawing windows, drawing no images.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Novel3DImageControllerNS;
using NovelImageInterface;
using NovelImageObjectNS;

namespace NovelImageWindowNS
{
    public class NovelGeneralImageController : INovelGeneralImageController
    {
    }

    public class NovelImageViewController : INovelImageViewController
    {
        private readonly List<NovelInstance> m_imageContainers = new List<NovelInstance>();
        private readonly List<INovelGeneralImageController> m_imageControllers = new List<INovelGeneralImageController>();
        private eDicomLevel m_viewDicomLevel = eDicomLevel.eSeriesLevel;

        public void SetViewDicomLevel(eDicomLevel level)
        {
            m_viewDicomLevel = level;
        }

        public void ClearImageContainers()
        {
            m_imageContainers.Clear();
        }

        public void AddImageContainer(NovelInstance inst)
        {
            m_imageContainers.Add(inst);
        }

        public IList<INovelGeneralImageController> GetAllImageController()
        {
            return m_imageControllers;
        }

        // 每个绘制窗口一个图像控制器
        public void SetImageControllerCount(int count)
        {
            m_imageControllers.Clear();
            for (int i = 0; i < count; i++)
            {
                m_imageControllers.Add(CreateImageController());
            }
        }

        protected virtual INovelGeneralImageController CreateImageController()
        {
            return new NovelGeneralImageController();
        }
    }

    public class NovelDrawingWnd : Border, INovelGeneralDrawingWnd
    {
        public NovelDrawingWnd()
        {
            Background = Brushes.Black;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
        }
    }

    // "NovelVirtualImageView"：自身没有界面，绘制窗口交给 DrawingWndContainer
    public class NovelVirtualImageView : INovelGeneralImageView
    {
        private readonly NovelImageViewController m_controller;
        private readonly List<NovelDrawingWnd> m_drawingWnds = new List<NovelDrawingWnd>();
        private int m_cols = 1;

        public NovelVirtualImageView(NovelImageViewController controller)
        {
            m_controller = controller;
        }

        public INovelDrawingWndContainer DrawingWndContainer { get; set; }
        public INovelImageViewController ImageViewController => m_controller;

        public void Split(int rows, int cols)
        {
            foreach (NovelDrawingWnd wnd in m_drawingWnds)
            {
                DrawingWndContainer?.RemoveDrawingWnd(wnd);
            }
            m_drawingWnds.Clear();
            m_cols = cols;
            for (int i = 0; i < rows * cols; i++)
            {
                m_drawingWnds.Add(new NovelDrawingWnd());
                DrawingWndContainer?.AddDrawingWnd(m_drawingWnds[i]);
            }
            m_controller.SetImageControllerCount(rows * cols);
        }

        public void MoveView(double x, double y, double width, double height)
        {
            if (m_drawingWnds.Count == 0)
            {
                return;
            }
            double cellWidth = width / m_cols;
            double cellHeight = height / (m_drawingWnds.Count / m_cols);
            for (int i = 0; i < m_drawingWnds.Count; i++)
            {
                m_drawingWnds[i].Margin = new Thickness(x + (i % m_cols) * cellWidth, y + (i / m_cols) * cellHeight, 0, 0);
                m_drawingWnds[i].Width = cellWidth;
                m_drawingWnds[i].Height = cellHeight;
            }
        }

        public void InvalidateDrawingWnd()
        {
            foreach (NovelDrawingWnd wnd in m_drawingWnds)
            {
                wnd.InvalidateVisual();
            }
        }
    }

    // 带界面的图像窗口；两种 MPR 控制器（controllerName）在此均由 Novel3DViewController 承担
    public class NovelImageView : UserControl, INovelGeneralImageView, INovelDrawingWndContainer
    {
        private readonly Grid m_grid = new Grid();
        private readonly NovelVirtualImageView m_view = new NovelVirtualImageView(new Novel3DViewController());

        public NovelImageView(string controllerName)
        {
            Content = m_grid;
            m_view.DrawingWndContainer = this;
        }

        public INovelDrawingWndContainer DrawingWndContainer
        {
            get { return m_view.DrawingWndContainer; }
            set { m_view.DrawingWndContainer = value; }
        }

        public INovelImageViewController ImageViewController => m_view.ImageViewController;

        public void Split(int rows, int cols)
        {
            m_view.Split(rows, cols);
        }

        public void MoveView(double x, double y, double width, double height)
        {
            Margin = new Thickness(x, y, 0, 0);
            Width = width;
            Height = height;
            m_view.MoveView(0, 0, width, height);
        }

        public void InvalidateDrawingWnd()
        {
            m_view.InvalidateDrawingWnd();
        }

        public void AddDrawingWnd(INovelGeneralDrawingWnd drawingWnd)
        {
            m_grid.Children.Add((UIElement)drawingWnd);
        }

        public void RemoveDrawingWnd(INovelGeneralDrawingWnd drawingWnd)
        {
            m_grid.Children.Remove((UIElement)drawingWnd);
        }
    }
}
