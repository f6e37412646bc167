/*
 * Builds synthetic reconstructions of Gaussian point sources with known per-axis widths and checks
 * that SSRProcessUnit reports those widths in millimetres, within 4 %, together with source
 * positions. MakeRecon writes the volume slice by slice. Calculate pairs it with a projection
 * instance and drives the unit. Fwhm turns each axis's sigma into the expected width. Without
 * scatter the unit must return eight values and with scatter six. Volumes with no sources, only
 * two sources, or no slice thickness must return fixed nonzero codes.
 */
using System;
using NovelImageObjectNS;
using Xunit;

namespace NovelQcSPECTSysSpatialResolutionActivity.Tests
{
    public class SSRProcessUnitTests
    {
        /// <summary>
        /// Every source sits at least 11 voxels from each face of this 64×64×40 volume (x 11 and
        /// 51, z 12 and 28), so each Gaussian fits well inside it.
        /// </summary>
        private const int Width = 64, Height = 64, Frames = 40;
        private static readonly double[] s_pixelSize = { 2.0, 2.5, 3.0 }; // mm: PixelSpacing, SliceThickness
        private static readonly double[] s_sigma = { 1.6, 2.2, 1.8 };     // voxels, X Y Z

        // 高斯点源 (x, y, z) 的重建图像，以 ushort 存储并带 RescaleSlope；可加一个弱的均匀圆柱
        private static NovelInstance MakeRecon(int[][] sources, double cylinder = 0.0, bool withSliceThickness = true)
        {
            NovelInstance recon = new NovelInstance(Width, Height) { SOPInstanceUID = "1.2.840.1", PixelSpacing = new[] { s_pixelSize[0], s_pixelSize[1] } };
            recon["RescaleSlope"] = "0.5";
            // Leaving out SliceThickness removes the Z spacing, and BadVolumes expects its own
            // error code for that.
            if (withSliceThickness)
            {
                recon["SliceThickness"] = "3.0";
            }
            for (int z = 0; z < Frames; z++)
            {
                ushort[] frame = new ushort[Width * Height];
                for (int i = 0; i < frame.Length; i++)
                {
                    // Voxels run row by row: i % Width is x and i / Width is y, e.g. i = 2113
                    // gives (1, 33).
                    int[] voxel = { i % Width, i / Width, z };
                    // The cylinder has radius 26 voxels about (31.5, 31.5) in every slice, so it
                    // also covers the outer sources at x 11 and 51, about 20.6 voxels away.
                    double value = Math.Pow(voxel[0] - 31.5, 2) + Math.Pow(voxel[1] - 31.5, 2) < 26 * 26 ? cylinder : 0.0;
                    foreach (int[] source in sources)
                    {
                        double r2 = 0.0;
                        for (int axis = 0; axis < 3; axis++)
                        {
                            // r2 is the squared distance measured in each axis's sigma, so a peak
                            // of 2000 at the source voxel falls to half at 1.1774 sigma, which
                            // makes Fwhm the expected width.
                            r2 += Math.Pow((voxel[axis] - source[axis]) / s_sigma[axis], 2);
                        }
                        value += 2000.0 * Math.Exp(-r2 / 2);
                    }
                    frame[i] = (ushort)Math.Round(value);
                }
                recon.AddFrame(frame);
            }
            return recon;
        }

        private static int Calculate(NovelInstance recon, bool withScatt, out float[] result)
        {
            // The projection supplies only a 2.0 mm spacing and, for scatter, the PINH collimator
            // type; its pixels are never filled.
            NovelInstance projection = new NovelInstance(Width, Height) { PixelSpacing = new[] { 2.0, 2.0 } };
            if (withScatt)
            {
                projection["CollimatorType"] = "PINH";
            }
            SSRProcessUnit unit = new SSRProcessUnit { WithScatt = withScatt };
            try
            {
                // Parameters are set before calculate, and ResultedData is read before UnLoad; the
                // finally block runs UnLoad even when calculate throws.
                unit.updateParam(recon, projection);
                int code = unit.calculate();
                result = unit.ResultedData;
                return code;
            }
            finally
            {
                unit.UnLoad();
            }
        }

        private static double Fwhm(int axis)
        {
            // 2.3548 × sigma is a Gaussian's full width at half maximum, and multiplying by pixel
            // size gives mm, e.g. X 2.3548 × 1.6 × 2.0 ≈ 7.54, Y ≈ 12.95, Z ≈ 12.72.
            return 2.3548 * s_sigma[axis] * s_pixelSize[axis];
        }

        private static void AssertWidth(double expected, float actual)
        {
            // Four percent either side, e.g. 7.54 mm accepts 7.23 to 7.84.
            Assert.InRange(actual, expected * 0.96, expected * 1.04);
        }

        [Fact]
        public void WithoutScatter_GivesTheFiveWidthsAndTheCentre()
        {
            int[][] sources = { new[] { 31, 33, 20 }, new[] { 11, 33, 20 }, new[] { 51, 33, 20 } };

            Assert.Equal(0, Calculate(MakeRecon(sources), false, out float[] result));

            // Expected layout: [0] mean of the centre source's X and Y widths, about 10.24 mm; [1]
            // its Z width; [2..4] peripheral widths in X, Y and Z; [5..7] the centre source's
            // voxel position.
            Assert.Equal(8, result.Length);
            AssertWidth((Fwhm(0) + Fwhm(1)) / 2, result[0]);
            AssertWidth(Fwhm(2), result[1]);
            AssertWidth(Fwhm(0), result[2]); // 外周点源在 X 方向偏离中心：径向为 X
            AssertWidth(Fwhm(1), result[3]);
            AssertWidth(Fwhm(2), result[4]);
            Assert.Equal(new float[] { 31, 33, 20 }, new[] { result[5], result[6], result[7] });
        }

        [Fact]
        public void WithScatter_GivesTheThreeWidthsAndTheSlices()
        {
            // The three sources lie in different slices over a uniform cylinder of 20 counts.
            int[][] sources = { new[] { 51, 33, 28 }, new[] { 31, 33, 12 }, new[] { 11, 33, 20 } };

            Assert.Equal(0, Calculate(MakeRecon(sources, 20.0), true, out float[] result));

            Assert.Equal(6, result.Length);
            AssertWidth((Fwhm(0) + Fwhm(1)) / 2, result[0]);
            AssertWidth(Fwhm(0), result[1]);
            AssertWidth(Fwhm(1), result[2]);
            // The slices come back in ascending order, 12, 20, 28, although the sources are listed
            // as 28, 12, 20.
            Assert.Equal(new float[] { 12, 20, 28 }, new[] { result[3], result[4], result[5] });
        }

        [Fact]
        public void BadVolumes_GiveTheirErrorCodes()
        {
            int[][] sources = { new[] { 31, 33, 20 }, new[] { 11, 33, 20 }, new[] { 51, 33, 20 } };

            // An empty volume must fail and leave ResultedData null. The result is checked for
            // null only in this first case.
            Assert.Equal(1617887235, Calculate(MakeRecon(new int[0][]), false, out float[] result));
            Assert.Null(result);
            Assert.Equal(1617887238, Calculate(MakeRecon(new[] { sources[0], sources[1] }), false, out result));
            Assert.Equal(1617887234, Calculate(MakeRecon(sources, withSliceThickness: false), false, out result));
        }
    }
}
