/*
 * Builds a spectral-resolution QC activity through the factory, feeds it a synthetic projection
 * and a synthetic reconstruction through two data pipes, and hosts its display widget in a WPF
 * window. Init must succeed before the window is created. Processing runs once the window has
 * loaded, and Uninit runs when it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;
using NovelProtocolInterface;

namespace NovelQcProHost
{
    // 宿主：经工厂（DllMain）创建活动，填入输入，显示面板，运行各步骤
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // The direct cast throws InvalidCastException if the factory returns an object of any
            // other type for this name.
            NovelGeneralActivity.NovelGeneralActivity activity = (NovelGeneralActivity.NovelGeneralActivity)NovelGeneralFactory.Instance()
                .CreateObject("NovelQcSPECTSysSpatialResolutionActivity");
            NovelActivityDataPipe projectionPipe = new NovelActivityDataPipe();
            projectionPipe.DataSource.DataBody = MakeProjection();
            NovelActivityDataPipe reconPipe = new NovelActivityDataPipe();
            // The projection is handed over as a bare instance, but the reconstruction is wrapped
            // in a one-element list.
            reconPipe.DataSource.DataBody = new List<NovelInstance> { MakeRecon() };
            activity.Inputers.Add(projectionPipe);
            activity.Inputers.Add(reconPipe);
            // Any nonzero result from Init ends Main before a window or Application exists, so
            // Uninit is not called on that path.
            if (activity.Init() != 0)
            {
                return;
            }

            Window window = new Window { Title = activity.ActivityName, Width = 1280, Height = 800, Content = activity.ActivityDisplayWidget };
            // Running the steps from Loaded means they start only after the display widget is part
            // of a shown window.
            window.Loaded += (sender, e) => activity.RunProcessingSteps();
            window.Closed += (sender, e) => activity.Uninit();
            new Application().Run(window);
        }

        // 以下两个图像代替上游的采集与重建：两探头 180° 的 LEHR 投影，和含三个点源（中心、两外周）的 OSEM 重建
        private static NovelInstance MakeProjection()
        {
            NovelInstance projection = new NovelInstance(64, 64) { SOPInstanceUID = "1.2.840.10.1", PixelSpacing = new[] { 4.8, 4.8 } };
            projection.ParentImageContainer = new NovelSeries { ParentImageContainer = new NovelStudy() };
            projection["Radionuclide"] = "Tc99m";
            projection["DetectorDescription"] = "Dual head";
            projection["CollimatorGridName"] = "LEHR\\LEHR";
            projection["StartAngle"] = "0\\180";
            projection["AngularStep"] = "6";
            projection["ScanArc"] = "180";
            projection["EnergyWindowLowerLimit"] = "126";
            projection["EnergyWindowUpperLimit"] = "154";
            // Every one of the 60 projection frames is all zeros; only the header values above
            // carry information.
            for (int view = 0; view < 60; view++)
            {
                projection.AddFrame(new ushort[64 * 64]);
            }
            return projection;
        }

        private static NovelInstance MakeRecon()
        {
            NovelInstance recon = new NovelInstance(64, 64) { SOPInstanceUID = "1.2.840.10.2", PixelSpacing = new[] { 4.8, 4.8 } };
            recon.ParentImageContainer = new NovelSeries { ParentImageContainer = new NovelStudy() };
            recon["SliceThickness"] = "4.8";
            recon["RescaleSlope"] = "1";
            recon["ReconstructionMethod"] = "OSEM";
            recon["RadialPosition"] = "150";
            int[] sourceX = { 32, 16, 48 };
            for (int z = 0; z < 32; z++)
            {
                ushort[] frame = new ushort[64 * 64];
                for (int i = 0; i < frame.Length; i++)
                {
                    foreach (int x in sourceX)
                    {
                        // Squared voxel distance to a source centred at (x, 32, 16), with i % 64
                        // giving the column and i / 64 the row.
                        double r2 = Math.Pow(i % 64 - x, 2) + Math.Pow(i / 64 - 32, 2) + Math.Pow(z - 16, 2);
                        // This is a Gaussian with sigma 1.5 voxels and peak 1000. One voxel off a
                        // centre, r2 = 1 and exp(-1/4.5) ≈ 0.80, so 800 is added after truncation.
                        // The sources are 16 voxels apart, so their sum stays far below ushort's
                        // limit.
                        frame[i] += (ushort)(1000 * Math.Exp(-r2 / (2 * 1.5 * 1.5)));
                    }
                }
                recon.AddFrame(frame);
            }
            return recon;
        }
    }
}
