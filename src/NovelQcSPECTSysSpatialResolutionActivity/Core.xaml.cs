/*
 * Hosts the panel of a SPECT system spatial-resolution QC activity: it shows projection and
 * reconstructed frames, fills an acquisition-parameter table and a QC result table, and displays
 * the reconstructed volume in either an MPR three-view or three parallel transverse views. The
 * owning activity drives it through UpdatePanel. An UpdateImage call stores both instances, fills
 * the parameter table, shows the frames and hands the data and the scatter flag to the process
 * unit. A Calc call passes the process unit's result array to onCalcComplete, which reads the
 * instances stored earlier, loads a matching result template, writes the values and builds the
 * volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using NovelProtocolInterface;
using NovelImageInterface;
using NovelImageObjectNS;
using NovelImageWindowNS;
using Novel3DModel;
namespace NovelQcSPECTSysSpatialResolutionActivity
{
    /// <summary>
    /// Core.xaml 的交互逻辑
    /// </summary>
    public partial class Core : System.Windows.Controls.UserControl, INovelActivityDisplayWidget, INovelDrawingWndContainer, INovelImageControllerEvent
    {
        /// <summary>
        /// Parameterless delegate that wraps the lambdas passed to Dispatcher.BeginInvoke, which
        /// takes a Delegate and so cannot accept a bare lambda without a concrete delegate type.
        /// </summary>
        private delegate void ShowDelegate();
        /// <summary>
        /// Two virtual views: one shows the projection instance, the other the reconstructed
        /// instance. Each draws into its own FrameView below, and the SizeChanged handlers keep its
        /// size in step with its grid.
        /// </summary>
        private NovelImageInterface.INovelGeneralImageView m_imageView4ProjectionFrameShow = null;
        private NovelImageInterface.INovelGeneralImageView m_imageView4TomoReconedFrameShow = null;
        private NovelImageView m_imageView = null;
        /// <summary>
        /// These FrameViews are added as children of the XAML grids in the constructor and then
        /// serve as the drawing-window containers of the two virtual views.
        /// </summary>
        private FrameView ImageGrid4ProjectionFrameView = new FrameView();
        private FrameView ImageGrid4TomoReconFrameView = new FrameView();

        /// <summary>
        /// Set only by an UpdateImage call to UpdatePanel that has both instances. onCalcComplete
        /// and updateData read them without null checks, so such an UpdateImage must come before
        /// any Calc result is shown.
        /// </summary>
        private NovelImageObjectNS.NovelInstance m_instReconed = null;
        private NovelImageObjectNS.NovelInstance m_instProjection = null;

        /// <summary>
        /// Three single-cell parallel MPR views, shown together in place of the MPR three-view when
        /// the result has scatter. Each gets the same volume but its own slice index in
        /// onCalcComplete.
        /// </summary>
        private NovelImageView m_imageView4TransUpper = null;
        private NovelImageView m_imageView4TransMiddle = null;
        private NovelImageView m_imageView4TransLower = null;

        /// <summary>
        /// Scatter choice of the panel. It is copied into the process unit's WithScatt on
        /// UpdateImage and in IsWithScatter_Click, and the process unit's value, not this one,
        /// picks the result layout in onCalcComplete.
        /// </summary>
        public bool WithOrNotScatt { get; set; } = false;

        public Core()
        {
            InitializeComponent();
            ShareLibraryWPF.StyleChange.TextTextBlock(this);
            this.QCResults.QCValueTableDisplayName = "SPECT系统重建空间分辨率QC结果";
            this.AcqParam.QCValueTableDisplayName = "采集参数";
            // DataContext is the control itself, so bindings in its XAML resolve against this
            // control's own properties.
            this.DataContext = this;

            // Default result template, shown until onCalcComplete loads the template that matches
            // the actual acquisition mode, collimator, method and scatter flag.
            this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_HEGP_FBP.xml");
            this.AcqParam.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_TomoAcqParam_Nema.xml");
            // The FrameViews are placed into the XAML grids before the virtual views below are
            // given them as drawing containers.
            ImageGrid4ProjectionFrameViewGrid.Children.Add(ImageGrid4ProjectionFrameView);
            ImageGrid4TomoReconFrameViewGrid.Children.Add(ImageGrid4TomoReconFrameView);

            // Created by name through the shared factory. The as cast yields null when the created
            // object does not implement INovelGeneralImageView.
            m_imageView4ProjectionFrameShow = NovelGeneralFactoryNS.NovelGeneralFactory.Instance().CreateObject("NovelVirtualImageView") as NovelImageInterface.INovelGeneralImageView;
            m_imageView4ProjectionFrameShow.DrawingWndContainer = ImageGrid4ProjectionFrameView;
            // Split(2, 2) lays the view out as two by two cells.
            m_imageView4ProjectionFrameShow.Split(2, 2);

            m_imageView4TomoReconedFrameShow = NovelGeneralFactoryNS.NovelGeneralFactory.Instance().CreateObject("NovelVirtualImageView") as NovelImageInterface.INovelGeneralImageView;
            m_imageView4TomoReconedFrameShow.DrawingWndContainer = ImageGrid4TomoReconFrameView;
            m_imageView4TomoReconedFrameShow.Split(2, 2);

            // MPR three-view split into three cells. It is shown for results without scatter,
            // where onCalcComplete loads the volume and sets its centre from the result array.
            m_imageView = new NovelImageWindowNS.NovelImageView("NovelMPRThreeViewController");
            m_imageView.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            m_imageView.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            m_imageView.Split(3, 1);
            ImageGrid4MPR.Children.Add(m_imageView);

            // Each parallel view is added to its grid and then split into one cell. onCalcComplete
            // loads the shared volume into all three with different slice indices.
            m_imageView4TransUpper = new NovelImageView("NovelMPRParallelViewController");
            m_imageView4TransUpper.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            m_imageView4TransUpper.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            Grid4TransUpper.Children.Add(m_imageView4TransUpper);
            m_imageView4TransUpper.Split(1, 1);

            m_imageView4TransMiddle = new NovelImageView("NovelMPRParallelViewController");
            m_imageView4TransMiddle.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            m_imageView4TransMiddle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            Grid4TransMiddle.Children.Add(m_imageView4TransMiddle);
            m_imageView4TransMiddle.Split(1, 1);

            m_imageView4TransLower = new NovelImageView("NovelMPRParallelViewController");
            m_imageView4TransLower.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            m_imageView4TransLower.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            Grid4TransLower.Children.Add(m_imageView4TransLower);
            m_imageView4TransLower.Split(1, 1);
        }

        ~Core()
        {
        }

        //绑定活动对象
        public INovelActivity Activity { get; set; }
        public String Title { get; set; }


        //监视窗口添加绘制窗口
        void INovelDrawingWndContainer.AddDrawingWnd(INovelGeneralDrawingWnd drawingWnd)
        {
            // Only drawing windows that are WPF UIElements can be hosted. Any other implementation
            // is ignored, and a null rootGrid or Children skips the add silently.
            var obj = drawingWnd as UIElement;
            if (null != obj)
            {
                rootGrid?.Children?.Add(obj);
            }

        }

        //监视窗口移除绘制窗口
        void INovelDrawingWndContainer.RemoveDrawingWnd(INovelGeneralDrawingWnd drawingWnd)
        {
            // Mirror of AddDrawingWnd: windows that are not UIElements are ignored, and a null
            // rootGrid or Children skips the removal.
            var obj = drawingWnd as UIElement;
            if (null != obj)
            {
                rootGrid?.Children?.Remove(obj);
            }

        }
        //是否为活动面板
        void INovelActivityDisplayWidget.Show(bool bShow)
        {
            // Visibility may only be set on the dispatcher thread. Calls from other threads are
            // queued with BeginInvoke and return before the change happens, while calls on the UI
            // thread apply it at once. Hidden keeps the control's layout space, unlike Collapsed.
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                if (bShow)
                {
                    this.Dispatcher.BeginInvoke(new ShowDelegate(() => { this.Visibility = System.Windows.Visibility.Visible; }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new ShowDelegate(() => { this.Visibility = System.Windows.Visibility.Hidden; }));
                }
            }
            else
            {
                if (bShow)
                {
                    this.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.Visibility = System.Windows.Visibility.Hidden;
                }
            }

        }




        //更新显示界面
        void INovelActivityDisplayWidget.UpdatePanel(string updateContent)
        {
            // actObj is null when no activity is bound or it is of another type. The UpdateImage
            // branch then does nothing, and the Calc branch passes null to onCalcComplete, which
            // returns early.
            NovelQcSPECTSysSpatialResolutionActivity actObj = Activity as NovelQcSPECTSysSpatialResolutionActivity;
            // updateContent selects the work. UpdateImage refreshes the tables, the frame views
            // and the process-unit inputs, Calc shows the process unit's result, and any other
            // string is ignored.
            if (CoreActivityDefine.UpdateImage == updateContent)
            {
                // Both instances are required. If either is missing, the stored instances keep
                // their previous values and nothing on screen changes.
                if (null != actObj && null != actObj.ProjectionInstance && null != actObj.ReconedInstance)
                {
                    m_instProjection = actObj.ProjectionInstance;
                    m_instReconed = actObj.ReconedInstance;
                    NovelImageObjectNS.NovelStudy Study = (m_instProjection.ParentImageContainer.ParentImageContainer) as NovelImageObjectNS.NovelStudy;

                    // Isotope names are joined with a trailing comma that Trim(',') removes below.
                    // For example, names A and B give "A,B," and then "A,B". A null list leaves an
                    // empty string.
                    List<string> isotopeNames = Utils2020.utils.getIsotopeNames(m_instProjection);
                    string sNames = "";
                    if (null != isotopeNames)
                    {
                        foreach (string name in isotopeNames)
                        {
                            sNames += name + ",";
                        }
                    }

                    // The detector info supplies the collimator names, angular step and total scan
                    // arc written to the table below.
                    Utils2020.DetectorInfo di = Utils2020.utils.getDetectorInfo(m_instProjection);
                    String[] collimatorName = di.CollimatorNames;

                    double dEnergy = Utils2020.utils.getEffectiveEnergy(m_instProjection);

                    // Each row is written by key into the ContentValue column. The keys refer to
                    // rows of the acquisition-parameter template loaded in the constructor.
                    AcqParam.SetTableParam("IsotopeName", "ContentValue", sNames.Trim(','));
                    AcqParam.SetTableParam("CalcTime", "ContentValue", System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
                    AcqParam.SetTableParam("AcqMode", "ContentValue", Utils2020.utils.getAcqMode(m_instProjection));

                    // Reconstruction method names are joined the same way as the isotope names:
                    // comma-separated with the trailing comma trimmed, and empty when the array is
                    // null.
                    String[] ClinicMethodNames = Utils2020.utils.getReconMethod(m_instReconed);
                    string sClinicMethodNames = "";
                    if (null != ClinicMethodNames)
                    {
                        foreach (string name in ClinicMethodNames)
                        {
                            sClinicMethodNames += name + ",";
                        }
                    }

                    AcqParam.SetTableParam("ReconMethod", "ContentValue", sClinicMethodNames.Trim(','));
                    // Dimensions come from the reconstructed instance as width X height X frame
                    // count, for example 128X128X64. The D format needs integer values.
                    AcqParam.SetTableParam("Dimensions", "ContentValue", string.Format("{0:D}X{1:D}X{2:D}", m_instReconed.Width, m_instReconed.Height, m_instReconed.GetFrameCount()));
                    // Pixel size takes the reconstructed instance's spacing, or the projection's
                    // spacing when the reconstructed one has none. The third entry is the slice
                    // thickness. F2 gives two decimals, so 4.4183 is written as 4.42.
                    double[] spatialRes = new double[] { m_instReconed.PixelSpacing == null ? m_instProjection.PixelSpacing[1] : m_instReconed.PixelSpacing[1],
                        m_instReconed.PixelSpacing == null ? m_instProjection.PixelSpacing[1] : m_instReconed.PixelSpacing[0],
                        Utils2020.utils.getSliceThickness(m_instReconed)};
                    AcqParam.SetTableParam("PixelSize", "ContentValue", string.Format("{0:F2}X{1:F2}X{2:F2}", spatialRes[0], spatialRes[1], spatialRes[2]));
                    AcqParam.SetTableParam("AngularStep", "ContentValue", string.Format("{0:F2}", di.dAngularStep));
                    // The number of views is read from the projection instance, not from the
                    // reconstruction.
                    AcqParam.SetTableParam("NumOfAngles", "ContentValue", string.Format("{0:D}", Utils2020.utils.getNumOfViews(m_instProjection)));

                    double dScanArc = di.TotalScanArc;
                    AcqParam.SetTableParam("ScanArc", "ContentValue", string.Format("{0:F2}", dScanArc));

                    //获取准直器名
                    string sCollimator = "";
                    // Collimator names are deduplicated by substring: a null entry, or a name
                    // already contained in the accumulated string, is skipped. Trim then strips
                    // NUL characters, spaces and commas from both ends, so names X and X give "X,
                    // " and then "X".
                    foreach (String name in collimatorName)
                        if (null != name && !sCollimator.Contains(name))
                            sCollimator += name + ", ";
                    sCollimator = sCollimator.Trim('\0', ' ', ',');
                    AcqParam.SetTableParam("CollimatorType", "ContentValue", sCollimator);

                    //显示投影图像和重建图像
                    m_imageView4ProjectionFrameShow?.ImageViewController?.SetViewDicomLevel(eDicomLevel.eSeriesLevel);
                    // Each view is cleared before the instance is added, so after each UpdateImage
                    // the view holds only the current instance. InvalidateDrawingWnd then redraws
                    // it.
                    m_imageView4ProjectionFrameShow?.ImageViewController?.ClearImageContainers();
                    m_imageView4ProjectionFrameShow?.ImageViewController?.AddImageContainer(m_instProjection);
                    m_imageView4ProjectionFrameShow?.InvalidateDrawingWnd();

                    m_imageView4TomoReconedFrameShow?.ImageViewController?.SetViewDicomLevel(eDicomLevel.eSeriesLevel);
                    m_imageView4TomoReconedFrameShow?.ImageViewController?.ClearImageContainers();
                    m_imageView4TomoReconedFrameShow?.ImageViewController?.AddImageContainer(m_instReconed);
                    m_imageView4TomoReconedFrameShow?.InvalidateDrawingWnd();


                    //传递数据
                    actObj?.ProcessUnit?.updateParam(m_instReconed, m_instProjection);

                    // The chain yields null only when actObj or ProcessUnit is null, so this check
                    // guards the assignment that pushes the panel's scatter choice into the
                    // process unit.
                    if (actObj?.ProcessUnit?.WithScatt != null)
                    {
                        actObj.ProcessUnit.WithScatt = this.WithOrNotScatt;
                    }

                }
            }
            else if (CoreActivityDefine.Calc == updateContent)
            {
                // ResultedData is read as the process unit holds it. The flag compares true with
                // the nullable chain, so a missing activity or process unit counts as no scatter.
                float[] fOutput = actObj?.ProcessUnit?.ResultedData;
                bool bOSCorrResult = true == actObj?.ProcessUnit?.WithScatt;
                onCalcComplete(fOutput, bOSCorrResult);
            }
            
        }

        
        /// <summary>
        /// The size handlers keep each image view filling its grid: MoveView gets the grid's new
        /// width and height at origin 0,0.
        /// </summary>
        private void ImageGrid4ProjectionFrameView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_imageView4ProjectionFrameShow?.MoveView(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        private void ImageGrid4TomoReconFrameView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_imageView4TomoReconedFrameShow?.MoveView(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        private void ImageGrid4MPR_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_imageView?.MoveView(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        private void Grid4TransUpper_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_imageView4TransUpper?.MoveView(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        private void Grid4TransMiddle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_imageView4TransMiddle?.MoveView(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        private void Grid4TransLower_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_imageView4TransLower?.MoveView(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        /// <summary>
        /// The image-controller event handlers have empty bodies, so these controller events have
        /// no effect on this panel.
        /// </summary>
        void INovelImageControllerEvent.OnImgeControllerMouseWheel(INovelGeneralImageController imageController, object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
        }

        void INovelImageControllerEvent.OnImageFocused(INovelGeneralImageController imageController)
        {
        }

        void INovelImageControllerEvent.OnImageSelecteEvent(INovelGeneralImageController imageController, ModifierKeys ModifierKey)
        {
        }

        //系统事件
        void INovelImageControllerEvent.OnImageChanged(INovelGeneralImageController imageController, eImageChangedEventType imageChangedEventType, object eventData)
        {
        }

        void INovelImageControllerEvent.OnPopupMenu(ContextMenu contextMenu)
        {
        }

        /// <summary>
        /// Every command is answered with true, and nothing else is done.
        /// </summary>
        bool INovelImageControllerEvent.OnImageControllerCommandEvent(string strCommand, object data)
        {
            return true;
        }
        void INovelImageControllerEvent.OnDBClickImageController(INovelGeneralImageController imageController, INovelGeneralDrawingWnd drawingWnd)
        {
        }


        /// <summary>
        /// Loads a volume into a parallel MPR view and centres the view's first image controller at
        /// half the reconstructed width and height, at the given slice index. The 2d divisor keeps
        /// fractions, so a width of 127 gives 63.5. It reads m_instReconed, so UpdateImage must
        /// have stored that instance first.
        /// </summary>
        void updateData(NovelImageView imageView, Novel3DVolumeModel model, double dSliceIdx)
        {
            (imageView.ImageViewController as Novel3DImageControllerNS.Novel3DViewController).Set3DVolumeModel(model);
            var controller = (imageView.ImageViewController.GetAllImageController()[0] as Novel3DImageControllerNS.NovelMPRImageController);
            controller.SetReconstructedCenter(m_instReconed.Width/2d, m_instReconed.Height /2d, dSliceIdx);
            imageView.InvalidateDrawingWnd();
        }

        /// <summary>
        /// Shows a finished calculation. It loads the result template, writes the values under keys
        /// that depend on the collimator position string, and builds a signed 16-bit volume from
        /// the reconstructed frames. With scatter, the volume goes to the three parallel views and
        /// fResults[0..5] are read; without scatter, it goes to the MPR three-view and
        /// fResults[0..7] are read, so the array must hold at least 6 or 8 entries.
        /// </summary>
        public void onCalcComplete(float[] fResults, bool bHasScatt)
        {
            // A null result, for example from a missing activity or process unit, leaves the
            // tables and views unchanged.
            if (null == fResults)
            {
                return;
            }
            Utils2020.DetectorInfo di = Utils2020.utils.getDetectorInfo(m_instProjection);
            String[] collimatorName = di.CollimatorNames;
            // Collimator names are concatenated without a separator. Only substring tests for LEGP
            // and HEGP follow, so the joining order does not change the choice.
            string CollimatorA = "";
            foreach (string name in collimatorName)
                CollimatorA += name;

            String acqMode = Utils2020.utils.getAcqMode(m_instProjection);

            String[] AdvMethod = Utils2020.utils.getReconMethod(m_instReconed);
            // Template choice: acquisition mode H, L or V selects the family. Then the collimator
            // (LEGP, HEGP, or any other treated as LEHR), the reconstruction method (FBP or OSEM)
            // and the scatter flag pick the file.
            if (acqMode == "H")
            {
                if (CollimatorA.Contains("LEGP"))
                {
                    // A null method array loads no template, so the table keeps the one loaded
                    // last. Without a break, every matching method loads its template, and the
                    // last match in the array wins.
                    if (AdvMethod != null)
                    {
                        foreach (String Method in AdvMethod)
                        {
                            if (Method.Contains("FBP"))
                            {
                                if (bHasScatt)
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_LEGP_FBP_SC.xml");
                                }
                                else
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_LEGP_FBP.xml");
                                }
                            }
                            else if (Method.Contains("OSEM"))
                            {
                                if (bHasScatt)
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_LEGP_OSEM_SC.xml");
                                }
                                else
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_LEGP_OSEM.xml");
                                }
                            }
                        }
                    }
                }
                else if (CollimatorA.Contains("HEGP"))
                {
                    if (AdvMethod != null)
                    {
                        foreach (String Method in AdvMethod)
                        {
                            if (Method.Contains("FBP"))
                            {
                                if (bHasScatt)
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_HEGP_FBP_SC.xml");
                                }
                                else
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_HEGP_FBP.xml");
                                }
                            }
                            // This test is a separate if, not else if, so a method name containing
                            // both FBP and OSEM loads the FBP template and then the OSEM one.
                            if (Method.Contains("OSEM"))
                            {
                                if (bHasScatt)
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_HEGP_OSEM_SC.xml");
                                }
                                else
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_HEGP_OSEM.xml");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The break after a match lets the first FBP or OSEM entry in the array decide
                    // here, unlike the LEGP and HEGP branches, where the last match decides.
                    if (AdvMethod != null)
                    {
                        foreach (String Method in AdvMethod)
                        {
                            if (Method.Contains("FBP"))
                            {
                                if (bHasScatt)
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_LEHR_FBP_SC.xml");
                                }
                                else
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_LEHR_FBP.xml");
                                }
                                break;
                            }
                            else if (Method.Contains("OSEM"))
                            {
                                if (bHasScatt)
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_LEHR_OSEM_SC.xml");
                                }
                                else
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_LEHR_OSEM.xml");
                                }
                                break;
                            }
                        }
                    }
                }
            }
            else if (acqMode == "L")
            {
                // Mode L has two collimator families: LEGP, and every other collimator loaded as
                // LEHR. Neither family breaks out of its loop.
                if (CollimatorA.Contains("LEGP"))
                {
                    if (AdvMethod != null)
                    {
                        foreach (var Method in AdvMethod)
                        {
                            if (Method.Contains("FBP"))
                            {
                                if (bHasScatt)
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_L_LEGP_FBP_SC.xml");
                                }
                                else
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_L_LEGP_FBP.xml");
                                }
                            }
                            else if (Method.Contains("OSEM"))
                            {
                                if (bHasScatt)
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_L_LEGP_OSEM_SC.xml");
                                }
                                else
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_L_LEGP_OSEM.xml");
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (AdvMethod != null)
                    {
                        foreach (var Method in AdvMethod)
                        {
                            if (Method.Contains("FBP"))
                            {
                                if (bHasScatt)
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_L_LEHR_FBP_SC.xml");
                                }
                                else
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_L_LEHR_FBP.xml");
                                }
                            }
                            else if (Method.Contains("OSEM"))
                            {
                                if (bHasScatt)
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_L_LEHR_OSEM_SC.xml");
                                }
                                else
                                {
                                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_L_LEHR_OSEM.xml");
                                }
                            }
                        }
                    }
                }
            }
            else if(acqMode == "V")
            {
                // Mode V ignores the collimator and the method; only the scatter flag picks
                // between its two templates.
                if(bHasScatt)
                {
                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_V_PLOS_SC.xml");
                }
                else
                {
                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_V_PLOS.xml");
                }
            }
            else
            {
                // Any mode other than H, L or V loads the H LEGP FBP pair, chosen only by the
                // scatter flag.
                if (bHasScatt)
                {
                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_LEGP_FBP_SC.xml");
                }
                else
                {
                    this.QCResults.LoadTableDataTemplateFile(@"..\Config\QCConfig\SPECTSYSFWHM\QC_SPECTSRSR_Nema_H_LEGP_FBP.xml");
                }
            }


            // The position string picks the key set. Null or empty gives unsuffixed keys; "15" and
            // "20" give suffixed keys with the other suffix hidden; any other value writes no QC
            // values, though the volume is still built and shown.
            string s = Utils2020.utils.getCollimatorPosStr(m_instReconed);

            if (bHasScatt)
            {
                if (String.IsNullOrEmpty(s))
                {
                    // The scatter layout has three values, fResults[0], [1] and [2], each
                    // formatted with two decimals, so 7.456 is written as 7.46.
                    QCResults.SetValueData("CenterTrans", string.Format("{0:F2}", fResults[0]));
                    QCResults.SetValueData("PeriphRadial", string.Format("{0:F2}", fResults[1]));
                    QCResults.SetValueData("PeriphTang", string.Format("{0:F2}", fResults[2]));
                }
                else
                {
                    // Rows of the unused suffix are hidden, so only one set of rows appears in the
                    // table.
                    if (0 == String.Compare(s, "15"))
                    {
                        QCResults.HideValueData("CenterTrans-15", false);
                        QCResults.HideValueData("PeriphRadial-15", false);
                        QCResults.HideValueData("PeriphTang-15", false);

                        QCResults.HideValueData("CenterTrans-20", true);
                        QCResults.HideValueData("PeriphRadial-20", true);
                        QCResults.HideValueData("PeriphTang-20", true);

                        QCResults.SetValueData("CenterTrans-15", string.Format("{0:F2}", fResults[0]));
                        QCResults.SetValueData("PeriphRadial-15", string.Format("{0:F2}", fResults[1]));
                        QCResults.SetValueData("PeriphTang-15", string.Format("{0:F2}", fResults[2]));
                    }
                    else if (0 == String.Compare(s, "20"))
                    {
                        QCResults.HideValueData("CenterTrans-15", true);
                        QCResults.HideValueData("PeriphRadial-15", true);
                        QCResults.HideValueData("PeriphTang-15", true);

                        QCResults.HideValueData("CenterTrans-20", false);
                        QCResults.HideValueData("PeriphRadial-20", false);
                        QCResults.HideValueData("PeriphTang-20", false);

                        QCResults.SetValueData("CenterTrans-20", string.Format("{0:F2}", fResults[0]));
                        QCResults.SetValueData("PeriphRadial-20", string.Format("{0:F2}", fResults[1]));
                        QCResults.SetValueData("PeriphTang-20", string.Format("{0:F2}", fResults[2]));
                    }
                }

                // The volume has the reconstructed width, height and frame count; the frame count
                // is cast to ushort for the constructor.
                Novel3DVolumeModel model = new Novel3DVolumeModel(m_instReconed.Width, m_instReconed.Height, (ushort)m_instReconed.GetFrameCount(), 16, 16, true, true);
                var frames = m_instReconed.GetFrame_NM();
                for (int i = 0; i < frames.Count; i++)
                {
                    // Each unsigned 16-bit sample is shifted down by 32768 into the signed range
                    // before SetImageData: 0 becomes -32768, 32768 becomes 0 and 65535 becomes
                    // 32767. The subtraction runs in int, so every result fits in a short.
                    var data = frames[i].GetPixelData<UInt16>();
                    short[] signedData = new short[data.Length];
                    for (int j = 0; j < data.Length; j++)
                    {
                        signedData[j] = (short)(data[j] - 32768);
                    }
                    model.SetImageData(signedData, i);
                }

                // fResults[3], [4] and [5] serve as the slice indices of the upper, middle and
                // lower views; updateData centres x and y.
                updateData(m_imageView4TransUpper, model, fResults[3]);
                updateData(m_imageView4TransMiddle, model, fResults[4]);
                updateData(m_imageView4TransLower, model, fResults[5]);
                // The grid swap is marshalled to the dispatcher thread as in Show. Called from
                // another thread, it takes effect after this method returns.
                if (Thread.CurrentThread != this.Dispatcher.Thread)
                {
                    this.Dispatcher.BeginInvoke(new ShowDelegate(() => {
                        ImageGrid4MPR.Visibility = System.Windows.Visibility.Hidden;
                        ImageGrid4ThreeTransViews.Visibility = System.Windows.Visibility.Visible;
                    }));
                }
                else
                {
                    ImageGrid4MPR.Visibility = System.Windows.Visibility.Hidden;
                    ImageGrid4ThreeTransViews.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                if (String.IsNullOrEmpty(s))
                {
                    // Without scatter there are five values, fResults[0] to [4], including the two
                    // axial values that the scatter layout lacks.
                    QCResults.SetValueData("CenterTrans", string.Format("{0:F2}", fResults[0]));
                    QCResults.SetValueData("CenterAxial", string.Format("{0:F2}", fResults[1]));
                    QCResults.SetValueData("PeriphRadial", string.Format("{0:F2}", fResults[2]));
                    QCResults.SetValueData("PeriphTang", string.Format("{0:F2}", fResults[3]));
                    QCResults.SetValueData("PeriphAxial", string.Format("{0:F2}", fResults[4]));
                }
                else
                {
                    if (0 == String.Compare(s, "15"))
                    {
                        QCResults.HideValueData("CenterTrans-15", false);
                        QCResults.HideValueData("CenterAxial-15", false);
                        QCResults.HideValueData("PeriphRadial-15", false);
                        QCResults.HideValueData("PeriphTang-15", false);
                        QCResults.HideValueData("PeriphAxial-15", false);

                        QCResults.HideValueData("CenterTrans-20", true);
                        QCResults.HideValueData("CenterAxial-20", true);
                        QCResults.HideValueData("PeriphRadial-20", true);
                        QCResults.HideValueData("PeriphTang-20", true);
                        QCResults.HideValueData("PeriphAxial-20", true);

                        QCResults.SetValueData("CenterTrans-15", string.Format("{0:F2}", fResults[0]));
                        QCResults.SetValueData("CenterAxial-15", string.Format("{0:F2}", fResults[1]));
                        QCResults.SetValueData("PeriphRadial-15", string.Format("{0:F2}", fResults[2]));
                        QCResults.SetValueData("PeriphTang-15", string.Format("{0:F2}", fResults[3]));
                        QCResults.SetValueData("PeriphAxial-15", string.Format("{0:F2}", fResults[4]));
                    }
                    else if (0 == String.Compare(s, "20"))
                    {
                        QCResults.HideValueData("CenterTrans-15", true);
                        QCResults.HideValueData("CenterAxial-15", true);
                        QCResults.HideValueData("PeriphRadial-15", true);
                        QCResults.HideValueData("PeriphTang-15", true);
                        QCResults.HideValueData("PeriphAxial-15", true);

                        QCResults.HideValueData("CenterTrans-20", false);
                        QCResults.HideValueData("CenterAxial-20", false);
                        QCResults.HideValueData("PeriphRadial-20", false);
                        QCResults.HideValueData("PeriphTang-20", false);
                        QCResults.HideValueData("PeriphAxial-20", false);

                        QCResults.SetValueData("CenterTrans-20", string.Format("{0:F2}", fResults[0]));
                        QCResults.SetValueData("CenterAxial-20", string.Format("{0:F2}", fResults[1]));
                        QCResults.SetValueData("PeriphRadial-20", string.Format("{0:F2}", fResults[2]));
                        QCResults.SetValueData("PeriphTang-20", string.Format("{0:F2}", fResults[3]));
                        QCResults.SetValueData("PeriphAxial-20", string.Format("{0:F2}", fResults[4]));
                    }
                }

                // Results without scatter show the single MPR three-view and hide the three
                // parallel views.
                if (Thread.CurrentThread != this.Dispatcher.Thread)
                {
                    this.Dispatcher.BeginInvoke(new ShowDelegate(() => {
                        ImageGrid4MPR.Visibility = System.Windows.Visibility.Visible;
                        ImageGrid4ThreeTransViews.Visibility = System.Windows.Visibility.Hidden;
                    }));
                }
                else
                {
                    ImageGrid4MPR.Visibility = System.Windows.Visibility.Visible;
                    ImageGrid4ThreeTransViews.Visibility = System.Windows.Visibility.Hidden;
                }

                // Same signed conversion as in the scatter branch, but the volume is loaded only
                // into the MPR three-view.
                Novel3DVolumeModel model = new Novel3DVolumeModel(m_instReconed.Width, m_instReconed.Height, (ushort)m_instReconed.GetFrameCount(), 16, 16, true, true);
                var frames = m_instReconed.GetFrame_NM();
                for (int i = 0; i < frames.Count; i++)
                {
                    var data = frames[i].GetPixelData<UInt16>();
                    short[] signedData = new short[data.Length];
                    for (int j = 0; j < data.Length; j++)
                    {
                        signedData[j] = (short)(data[j] - 32768);
                    }
                    model.SetImageData(signedData, i);
                }
                (m_imageView.ImageViewController as Novel3DImageControllerNS.Novel3DViewController).Set3DVolumeModel(model);
                // fResults[5], [6] and [7] give the centre directly, instead of the half width and
                // half height that updateData uses.
                var controller = (m_imageView.ImageViewController.GetAllImageController()[0] as Novel3DImageControllerNS.NovelMPRImageController);
                controller.SetReconstructedCenter(fResults[5], fResults[6], fResults[7]);
                m_imageView.InvalidateDrawingWnd();
            }
        }

        /// <summary>
        /// Copies the panel's scatter choice into the process unit and asks the activity to
        /// recalculate with ReCalc. On the next Calc update, the process unit's flag picks the
        /// result layout and template.
        /// </summary>
        private void IsWithScatter_Click(object sender, RoutedEventArgs e)
        {
            (Activity as NovelQcSPECTSysSpatialResolutionActivity).ProcessUnit.WithScatt = this.WithOrNotScatt;
            (Activity as NovelQcSPECTSysSpatialResolutionActivity).OnCustomPanelCommand(CoreActivityDefine.ReCalc, null);
        }
    }
}
