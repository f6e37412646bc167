// Stand-in for the platform library NovelImageInterface: the interfaces of the image views, their drawing
// windows and their controllers.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using NovelImageObjectNS;

namespace NovelImageInterface
{
    public enum eDicomLevel
    {
        eSeriesLevel
    }

    public enum eImageChangedEventType
    {
    }

    public interface INovelGeneralDrawingWnd
    {
    }

    public interface INovelGeneralImageController
    {
    }

    public interface INovelDrawingWndContainer
    {
        void AddDrawingWnd(INovelGeneralDrawingWnd drawingWnd);
        void RemoveDrawingWnd(INovelGeneralDrawingWnd drawingWnd);
    }

    public interface INovelImageControllerEvent
    {
        void OnImgeControllerMouseWheel(INovelGeneralImageController imageController, object sender, MouseWheelEventArgs e);
        void OnImageFocused(INovelGeneralImageController imageController);
        void OnImageSelecteEvent(INovelGeneralImageController imageController, ModifierKeys ModifierKey);
        void OnImageChanged(INovelGeneralImageController imageController, eImageChangedEventType imageChangedEventType, object eventData);
        void OnPopupMenu(ContextMenu contextMenu);
        bool OnImageControllerCommandEvent(string strCommand, object data);
        void OnDBClickImageController(INovelGeneralImageController imageController, INovelGeneralDrawingWnd drawingWnd);
    }

    public interface INovelImageViewController
    {
        void SetViewDicomLevel(eDicomLevel level);
        void ClearImageContainers();
        void AddImageContainer(NovelInstance inst);
        IList<INovelGeneralImageController> GetAllImageController();
    }

    public interface INovelGeneralImageView
    {
        INovelDrawingWndContainer DrawingWndContainer { get; set; }
        INovelImageViewController ImageViewController { get; }
        void Split(int rows, int cols);
        void MoveView(double x, double y, double width, double height);
        void InvalidateDrawingWnd();
    }
}
