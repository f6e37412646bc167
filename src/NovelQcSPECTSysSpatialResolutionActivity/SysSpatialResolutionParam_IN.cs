/*
 * Holds the inputs for the spatial resolution algorithm and writes them into its text parameter
 * file. The save method copies a template line by line. A line that begins with a known key is
 * replaced by that key and the matching value from SysSpatialResolutionParam_IN, and every other
 * line is copied unchanged. The index of the matched key is cast to SSRP to choose the value.
 */
using System;
using System.Text;

namespace NovelQcSPECTSysSpatialResolutionActivity
{
    /// <summary>
    /// Filled by SSRProcessUnit.updateParam and calculate; HasScatter and IsMPHData are set to 1 or
    /// 0 by those callers, and that number is written to the file as is.
    /// </summary>
    public class SysSpatialResolutionParam_IN
    {
        public string RawImageDataPath { get; set; } = "./raw.data";
        public int RawDataOffset { get; set; } = 0;
        public int ImageXSize { get; set; } = 0;
        public int ImageYSize { get; set; }= 0;
        public int ImageZSize { get; set; } = 0;
        public double PixelSizeX { get; set; } = 0.0;
        public double PixelSizeY { get; set; } = 0.0;
        public double PixelSizeZ { get; set; } = 0.0;
        public int HasScatter { get; set; } = 0;
        public int IsMPHData = 0;
    }

    class SysSpatialResolutionParam_InputFile
    {
        //这个顺序和枚举必须相同
        public static readonly string[] SSRP_SETTING_STRING = {"RawFaultDataPath:=",
                                                      "RawFrameDataOffset:=",
                                                      "ImageXSize:=",
                                                      "ImageYSize:=",
                                                      "ImageZSize:=",

                                                      "PixelSizeX:=",
                                                      "PixelSizeY:=",
                                                      "PixelSizeZ:=",
                                                      "HasScatter:=",

                                                      "IsMPHIn:="
                                                      };
        //字符串下标
        enum SSRP { RawImageDataPath = 0,
            /// <summary>
            /// Each member's value is the index of its key, with RawImageDataPath at 0; for
            /// example, PixelSizeX is 5 and so fills the line keyed "PixelSizeX:=".
            /// </summary>
            RawDataOffset,
            ImageXSize,
            ImageYSize,
            ImageZSize,
            PixelSizeX,
            PixelSizeY,
            PixelSizeZ,
            HasScatter,
            IsMPHData,
            /// <summary>
            /// Equals 10, the key count; the loop never reaches it because i stays below the array
            /// length.
            /// </summary>
            SSRP_TOTAL_NUMBER
        };

        public static bool SaveSysSpatialResolutionParamInputFile(string fileName, SysSpatialResolutionParam_IN param, bool bIsMPHIn = false)
        {
            string templateFilePath = NovelPathHelper.AlgorithmHelper.AlgorithmNEMA_TemplatesPath;
            // The MPH flag chooses between two templates in the NEMA templates directory.
            string tmpFile = bIsMPHIn ? "SPECTSysSpatialResolution_Template_MPH.par" : "SPECTSysSpatialResolution.par";
            templateFilePath = System.IO.Path.Combine(templateFilePath, tmpFile);
            // The template is read with the system default encoding; the output replaces any
            // existing file with the same name.
            System.IO.StreamReader sr = new System.IO.StreamReader(templateFilePath, System.Text.Encoding.Default);


            System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
            System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);




            string line;
            while ((line = sr.ReadLine()) != null)
            {
                bool bData = false;

                // Only spaces are trimmed, so a line indented with tabs matches no key and is
                // copied unchanged.
                string sTmpLine = line.Trim(' ');
                //'=' 当前字符串前面的字符
                for (int i = 0; i < SSRP_SETTING_STRING.Length; i++)
                {
                    // Keys are matched as prefixes and the first match wins; none of these keys is
                    // a prefix of another, so each line matches at most one.
                    string tmpstr = SSRP_SETTING_STRING[i].Trim(' ');
                    if (sTmpLine.StartsWith(tmpstr))
                    {
                        bData = true;

                        // Anything after the key on the template line is dropped; for example,
                        // "ImageXSize:= 128;" becomes "ImageXSize:= 256;" when param.ImageXSize is
                        // 256.
                        sw.Write(SSRP_SETTING_STRING[i] + " ");
                        switch ((SSRP)i)
                        {
                            case SSRP.RawImageDataPath:
                                sw.Write(param.RawImageDataPath);
                                break;
                            case SSRP.RawDataOffset:
                                sw.Write(param.RawDataOffset);
                                break;
                            case SSRP.ImageXSize:
                                sw.Write(param.ImageXSize);
                                break;
                            case SSRP.ImageYSize:
                                sw.Write(param.ImageYSize);
                                break;
                            case SSRP.ImageZSize:
                                sw.Write(param.ImageZSize);
                                break;
                            case SSRP.PixelSizeX:
                                sw.Write(param.PixelSizeX);
                                break;
                            case SSRP.PixelSizeY:
                                sw.Write(param.PixelSizeY);
                                break;
                            case SSRP.PixelSizeZ:
                                sw.Write(param.PixelSizeZ);
                                break;
                            case SSRP.HasScatter:
                                sw.Write(param.HasScatter);
                                break;
                            case SSRP.IsMPHData:
                                sw.Write(param.IsMPHData);
                                break;
                            default:
                                break;
                        }
                        // Each replaced line ends with a semicolon and a bare line feed,
                        // regardless of the template's own line ending.
                        sw.Write(";\n");
                        break;
                    }
                }

                if (bData == false)
                {
                    // Unmatched lines, including comments and blank lines, pass through, and their
                    // line ending becomes a line feed.
                    sw.Write(line + "\n");
                }
            }

            sw.Flush();
            sw.Close(); fs.Close(); sr.Close();

            // Returns true once the whole template is copied; a missing template or an unwritable
            // output throws instead of returning false.
            return true;
        }
    }
}
