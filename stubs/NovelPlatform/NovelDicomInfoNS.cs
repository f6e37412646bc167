// Stand-in for the platform library NovelDicomInfoNS: DICOM attribute helpers.
using System.Globalization;
using System.Linq;
using NovelImageObjectNS;

namespace NovelDicomInfoNS
{
    public static class CommonDicomDefine
    {
        public static void getScaleInfo(NovelInstance inst, ref double scale, ref double intercept)
        {
            if (double.TryParse(inst["RescaleSlope"], NumberStyles.Float, CultureInfo.InvariantCulture, out double slope))
            {
                scale = slope;
            }
            if (double.TryParse(inst["RescaleIntercept"], NumberStyles.Float, CultureInfo.InvariantCulture, out double offset))
            {
                intercept = offset;
            }
        }
    }

    public static class MPHDicomDefine
    {
        // 多针孔准直器数据
        public static bool IsMPH(NovelInstance inst)
        {
            return inst.GetAttributeValues("CollimatorType")?.Contains("PINH") == true;
        }
    }
}
