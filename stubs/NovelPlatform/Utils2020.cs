// Stand-in for the platform library Utils2020: pixel conversion and the acquisition facts that the QC
// activities read from the DICOM attributes of an image.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NovelImageObjectNS;

namespace Utils2020
{
    public class DetectorInfo
    {
        public string DetectorDescription { get; set; }
        public string[] CollimatorNames { get; set; }
        public double dAngularStep { get; set; }
        public double TotalScanArc { get; set; }
    }

    public static class utils
    {
        public static float[] ushort2float(ushort[] data, float scale, float intercept)
        {
            return data.Select(value => value * scale + intercept).ToArray();
        }

        public static byte[] GetBytes(float[] data)
        {
            byte[] bytes = new byte[data.Length * sizeof(float)];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static double getSliceThickness(NovelInstance inst)
        {
            return getNumbers(inst, "SliceThickness")?[0] ?? 0.0;
        }

        public static List<string> getIsotopeNames(NovelInstance inst)
        {
            return inst.GetAttributeValues("Radionuclide")?.ToList();
        }

        public static DetectorInfo getDetectorInfo(NovelInstance inst)
        {
            return new DetectorInfo
            {
                DetectorDescription = inst["DetectorDescription"] ?? "",
                CollimatorNames = inst.GetAttributeValues("CollimatorGridName") ?? new string[0],
                dAngularStep = getNumbers(inst, "AngularStep")?[0] ?? 0.0,
                TotalScanArc = getNumbers(inst, "ScanArc")?[0] ?? 0.0
            };
        }

        // 能窗中心
        public static double getEffectiveEnergy(NovelInstance inst)
        {
            double[] lower = getNumbers(inst, "EnergyWindowLowerLimit");
            double[] upper = getNumbers(inst, "EnergyWindowUpperLimit");
            return (lower == null || upper == null) ? 0.0 : (lower[0] + upper[0]) / 2.0;
        }

        // 探头夹角：180° 为 "H"，90° 为 "L"，其他为 "V"
        public static string getAcqMode(NovelInstance inst)
        {
            double[] startAngles = getNumbers(inst, "StartAngle");
            if (startAngles == null || startAngles.Length < 2)
            {
                return "";
            }
            double angle = Math.Abs(startAngles[1] - startAngles[0]) % 360.0;
            angle = Math.Min(angle, 360.0 - angle);
            if (Math.Abs(angle - 180.0) < 0.5)
            {
                return "H";
            }
            return Math.Abs(angle - 90.0) < 0.5 ? "L" : "V";
        }

        public static int getNumOfViews(NovelInstance inst)
        {
            return inst.GetFrameCount();
        }

        public static string[] getReconMethod(NovelInstance inst)
        {
            return inst.GetAttributeValues("ReconstructionMethod");
        }

        // 平均旋转半径（mm），以整厘米表示
        public static string getCollimatorPosStr(NovelInstance inst)
        {
            double[] radialPositions = getNumbers(inst, "RadialPosition");
            return radialPositions == null ? "" : Math.Round(radialPositions.Average() / 10.0).ToString(CultureInfo.InvariantCulture);
        }

        private static double[] getNumbers(NovelInstance inst, string keyword)
        {
            return inst.GetAttributeValues(keyword)?.Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
