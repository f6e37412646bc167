// Stand-in for the platform library AlgorithCSWrapper, the wrapper of the native algorithm library
// "QualityControlIndex", which is absent: its one algorithm that the plug-in calls, the NEMA SPECT system
// spatial resolution of point sources ("SpectSystemReconSpatialResolution"), done here in managed code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace AlgorithCSWrapper
{
    public static class AlgorithWrapper
    {
        private const string QualityControlIndexDll = "QualityControlIndex";
        private static readonly Dictionary<IntPtr, SpectSystemReconSpatialResolution> s_algorithms = new Dictionary<IntPtr, SpectSystemReconSpatialResolution>();
        private static int s_lastHandle = 0;

        public static bool InitDll(string dllName)
        {
            return dllName == QualityControlIndexDll;
        }

        public static void UnloadDll()
        {
            foreach (IntPtr handle in s_algorithms.Keys.ToList())
            {
                UnloadAlgorith(handle);
            }
        }

        public static IntPtr InitAlgorith(string algorithmName, string param, string dllName)
        {
            if (algorithmName != "SpectSystemReconSpatialResolution" || dllName != QualityControlIndexDll)
            {
                return IntPtr.Zero;
            }
            IntPtr handle = new IntPtr(++s_lastHandle);
            s_algorithms[handle] = new SpectSystemReconSpatialResolution();
            return handle;
        }

        public static void UnloadAlgorith(IntPtr handle)
        {
            if (s_algorithms.TryGetValue(handle, out SpectSystemReconSpatialResolution algorithm))
            {
                algorithm.FreeOutput();
                s_algorithms.Remove(handle);
            }
        }

        public static int Calculate(IntPtr handle, string parFile, string outFile, int flag)
        {
            return s_algorithms[handle].Calculate(parFile);
        }

        public static void GetOutput(IntPtr handle, ref IntPtr output, ref int size)
        {
            output = s_algorithms[handle].Output;
            size = s_algorithms[handle].OutputSize;
        }
    }

    internal class SpectSystemReconSpatialResolution
    {
        private const double MinSourceDistance = 20.0; // mm

        private float[] m_volume;
        private int[] m_size;
        private double[] m_pixelSize;

        public IntPtr Output { get; private set; } = IntPtr.Zero;
        public int OutputSize { get; private set; } = 0;

        public void FreeOutput()
        {
            Marshal.FreeHGlobal(Output);
            Output = IntPtr.Zero;
            OutputSize = 0;
        }

        public int Calculate(string parFile)
        {
            FreeOutput();
            Dictionary<string, string> param = new Dictionary<string, string>();
            try
            {
                foreach (string line in File.ReadAllLines(parFile))
                {
                    int pos = line.IndexOf(":=");
                    if (pos > 0)
                    {
                        param[line.Substring(0, pos).Trim()] = line.Substring(pos + 2).Trim().TrimEnd(';').Trim();
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return 1617887232;
            }

            string[] sizeKeys = { "ImageXSize", "ImageYSize", "ImageZSize" };
            string[] pixelSizeKeys = { "PixelSizeX", "PixelSizeY", "PixelSizeZ" };
            m_size = new int[3];
            m_pixelSize = new double[3];
            for (int axis = 0; axis < 3; axis++)
            {
                if (!param.TryGetValue(sizeKeys[axis], out string size) || !int.TryParse(size, out m_size[axis]) || m_size[axis] <= 0 ||
                    !param.TryGetValue(pixelSizeKeys[axis], out string pixelSize) || !double.TryParse(pixelSize, out m_pixelSize[axis]) || m_pixelSize[axis] <= 0)
                {
                    return 1617887234;
                }
            }
            if (!param.TryGetValue("RawFaultDataPath", out string dataPath) ||
                !param.TryGetValue("RawFrameDataOffset", out string offsetValue) || !long.TryParse(offsetValue, out long offset) ||
                !param.TryGetValue("HasScatter", out string scatterValue) || !int.TryParse(scatterValue, out int hasScatter))
            {
                return 1617887234;
            }
            bool scatter = hasScatter == 1;

            int count = m_size[0] * m_size[1] * m_size[2];
            if (!File.Exists(dataPath) || new FileInfo(dataPath).Length < offset + count * sizeof(float))
            {
                return 1617887233;
            }
            byte[] bytes = File.ReadAllBytes(dataPath);
            m_volume = new float[count];
            Buffer.BlockCopy(bytes, (int)offset, m_volume, 0, count * sizeof(float));

            float max = m_volume.Max();
            if (max <= 0)
            {
                return 1617887235;
            }

            // 点源：依次取离已选点源都不少于 20 mm、且不低于最亮体素一半的最亮体素
            List<int[]> sources = new List<int[]>();
            foreach (int index in Enumerable.Range(0, count).Where(i => m_volume[i] >= max / 2).OrderByDescending(i => m_volume[i]))
            {
                int[] voxel = { index % m_size[0], index / m_size[0] % m_size[1], index / (m_size[0] * m_size[1]) };
                if (sources.All(source => Distance(source, voxel) >= MinSourceDistance))
                {
                    sources.Add(voxel);
                    if (sources.Count == 3)
                    {
                        break;
                    }
                }
            }
            if (sources.Count < 3)
            {
                return scatter ? 1617887242 : 1617887238;
            }

            // 中心点源：横断面上离图像中心最近者
            int[] centre = sources.OrderBy(source => Math.Pow((source[0] - (m_size[0] - 1) / 2.0) * m_pixelSize[0], 2) +
                                                     Math.Pow((source[1] - (m_size[1] - 1) / 2.0) * m_pixelSize[1], 2)).First();
            double? centreX = Fwhm(centre, 0);
            double? centreY = Fwhm(centre, 1);
            double? centreZ = scatter ? 0.0 : Fwhm(centre, 2);
            if (centreX == null || centreY == null || centreZ == null)
            {
                return scatter ? 1617887249 : 1617887239;
            }

            double radial = 0.0, tangential = 0.0, axial = 0.0;
            foreach (int[] source in sources.Where(source => source != centre))
            {
                double? fwhmX = Fwhm(source, 0);
                if (fwhmX == null)
                {
                    return scatter ? 1617887246 : 1617887240;
                }
                double? fwhmY = Fwhm(source, 1);
                if (fwhmY == null)
                {
                    return scatter ? 1617887247 : 1617887241;
                }
                double? fwhmZ = scatter ? 0.0 : Fwhm(source, 2);
                if (fwhmZ == null)
                {
                    return 1617887237;
                }
                // 离中心点源更远的横断方向为径向，另一方向为切向
                bool radialIsX = Math.Abs(source[0] - centre[0]) * m_pixelSize[0] > Math.Abs(source[1] - centre[1]) * m_pixelSize[1];
                radial += (radialIsX ? fwhmX.Value : fwhmY.Value) / 2.0;
                tangential += (radialIsX ? fwhmY.Value : fwhmX.Value) / 2.0;
                axial += fwhmZ.Value / 2.0;
            }

            double centreTrans = (centreX.Value + centreY.Value) / 2.0;
            float[] output = scatter
                ? new[] { centreTrans, radial, tangential }.Concat(sources.Select(source => (double)source[2]).OrderBy(z => z)).Select(v => (float)v).ToArray()
                : new[] { centreTrans, centreZ.Value, radial, tangential, axial, centre[0], centre[1], centre[2] }.Select(v => (float)v).ToArray();
            OutputSize = output.Length * sizeof(float);
            Output = Marshal.AllocHGlobal(OutputSize);
            Marshal.Copy(output, 0, Output, output.Length);
            return 0;
        }

        private double Distance(int[] a, int[] b)
        {
            return Math.Sqrt(Enumerable.Range(0, 3).Sum(axis => Math.Pow((a[axis] - b[axis]) * m_pixelSize[axis], 2)));
        }

        // 过峰值体素、沿 axis 的一维剖面的半高宽（mm）；剖面在体内两侧未都降到半高以下时无峰，返回 null
        private double? Fwhm(int[] peak, int axis)
        {
            int c = peak[axis];
            int n = m_size[axis];
            int stride = axis == 0 ? 1 : axis == 1 ? m_size[0] : m_size[0] * m_size[1];
            int start = peak[0] + m_size[0] * (peak[1] + m_size[1] * peak[2]) - c * stride;
            Func<int, double> profile = k => m_volume[start + k * stride];
            if (c == 0 || c == n - 1)
            {
                return null;
            }
            // 过峰值点及其两邻点的抛物线求最大值
            double y0 = profile(c), yLeft = profile(c - 1), yRight = profile(c + 1);
            double curvature = yLeft - 2 * y0 + yRight;
            double half = (curvature < 0 ? y0 - (yRight - yLeft) * (yRight - yLeft) / (8 * curvature) : y0) / 2;
            int left = c;
            while (left >= 0 && profile(left) >= half)
            {
                left--;
            }
            int right = c;
            while (right < n && profile(right) >= half)
            {
                right++;
            }
            if (left < 0 || right >= n)
            {
                return null;
            }
            double xLeft = left + (half - profile(left)) / (profile(left + 1) - profile(left));
            double xRight = right - 1 + (profile(right - 1) - half) / (profile(right - 1) - profile(right));
            return (xRight - xLeft) * m_pixelSize[axis];
        }
    }
}
