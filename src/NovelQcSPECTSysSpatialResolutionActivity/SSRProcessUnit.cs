/*
 * Runs one native spatial resolution algorithm in a fixed sequence: the constructor gets the
 * algorithm handle, updateParam writes the reconstructed image to a temporary float file and
 * records its size and spacing, calculate saves those settings as a parameter file and runs the
 * algorithm, and UnLoad deletes the temporary file and releases the handle. The shared m_param
 * record carries data between these calls, so updateParam must run before calculate. WithScatt
 * must be set before calculate because it fixes both the scatter flag and the number of results.
 */
using System;
using System.Text;
using AlgorithCSWrapper;
using System.IO;
using System.Runtime.InteropServices;
using Utils2020;
using NovelDicomInfoNS;

namespace NovelQcSPECTSysSpatialResolutionActivity
{
    public class SSRProcessUnit
    {
        /// <summary>
        /// Filled by updateParam and read by calculate; its RawImageDataPath also tells UnLoad and
        /// updateParam which temporary file to delete.
        /// </summary>
        private SysSpatialResolutionParam_IN m_param = new SysSpatialResolutionParam_IN();
        private IntPtr m_pAlgInterface = IntPtr.Zero;
        public float[] ResultedData { get; set; } = null;

        public SSRProcessUnit()
        {
            m_pAlgInterface = AlgorithWrapper.InitAlgorith("SpectSystemReconSpatialResolution", "", "QualityControlIndex");
            // Construction fails rather than leaving a zero handle, so an existing instance always
            // holds the handle it was given.
            if( IntPtr.Zero == m_pAlgInterface)
            {
                throw ( new System.Exception("QC AlgorithWrapper get interface of  " +
                                     "SpectSystemReconSpatialResolution" + " failed" ) );
            }
        }

        /// <summary>
        /// Before the first updateParam the path still holds the record's default, so a file at
        /// that default path is deleted as well.
        /// </summary>
        public void UnLoad()
        {

            // 删除数据文件
            if (m_param.RawImageDataPath.Length > 0 && File.Exists(m_param.RawImageDataPath))
            {
                File.Delete(m_param.RawImageDataPath);
            }

            if ( m_pAlgInterface != IntPtr.Zero)
                AlgorithWrapper.UnloadAlgorith(m_pAlgInterface);

        }

        public void updateParam(NovelImageObjectNS.NovelInstance instReconed, NovelImageObjectNS.NovelInstance instProjection)
        {
            // 删除数据文件
            if (m_param.RawImageDataPath.Length > 0 && File.Exists(m_param.RawImageDataPath))
            {
                File.Delete(m_param.RawImageDataPath);
            }

            double originalScale = 1.0;
            double originalIntercept = 0.0;
            CommonDicomDefine.getScaleInfo(instReconed, ref originalScale, ref originalIntercept);

            // 存储图像
            string strImagePath = instReconed.SOPInstanceUID + "_" + System.DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".dat";
            // The name joins the SOP instance UID with a millisecond timestamp and is relative to
            // the working directory; pixels are stored as floats after rescaling with the scale
            // and intercept read above.
            using (var fs = File.Open(strImagePath, FileMode.Create))
            using (var bw = new BinaryWriter(fs))
            {
                // 读原始数据
                var orgData = instReconed.GetPixelData<ushort>();

                // 存储绝对值
                bw.Write(utils.GetBytes(utils.ushort2float(orgData, (float)originalScale, (float)originalIntercept)));
            }

            m_param.RawImageDataPath = strImagePath;
            // The float data starts at byte 0 because nothing else is written before it.
            m_param.RawDataOffset = 0;

            // Without pixel spacing on the reconstructed instance, both X and Y take the
            // projection's first spacing value; Z always comes from the slice thickness.
            double[] orgPixelSize = { instReconed.PixelSpacing == null? instProjection.PixelSpacing[0] : (instReconed.PixelSpacing[0]), 
                                      instReconed.PixelSpacing == null? instProjection.PixelSpacing[0] : (instReconed.PixelSpacing[1]),
                                    utils.getSliceThickness(instReconed)};

            m_param.ImageXSize = instReconed.Width;
            m_param.ImageYSize = instReconed.Height;
            m_param.ImageZSize = instReconed.GetFrameCount();

            // 1 when either instance is MPH; calculate also uses this flag to choose the MPH
            // template.
            m_param.IsMPHData = (MPHDicomDefine.IsMPH(instProjection) || MPHDicomDefine.IsMPH(instReconed)) ? 1 : 0;
            m_param.PixelSizeX = orgPixelSize[0];
            m_param.PixelSizeY = orgPixelSize[1];
            m_param.PixelSizeZ = orgPixelSize[2];

        }
        public bool WithScatt
        {
            get; set;
        }
        public Int32 calculate()
        {
            Int32 retErr = 0;

            // Cleared first so a failed run leaves null instead of an earlier run's results.
            ResultedData = null;

            m_param.HasScatter = WithScatt ? 1 : 0;
            var fileName = "SaveSysSpatialResolutionParam_" + System.DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".par";
            bool bok = SysSpatialResolutionParam_InputFile.SaveSysSpatialResolutionParamInputFile(
                fileName, m_param, 
                m_param.IsMPHData == 1
                );
            if (bok)
            {
                retErr = AlgorithWrapper.Calculate(m_pAlgInterface, fileName, "", 0);

                // 把结果数据拿出来
                if (retErr == 0)
                {
                    // Six floats come back with scatter and eight without, so the native output
                    // must be exactly 24 or 32 bytes; any other size leaves ResultedData null even
                    // though the algorithm's success code is returned.
                    int nNum = (m_param.HasScatter == 1) ? 6 : 8;
                    float[] data_x = new float[nNum];

                    int block_size_of_output = Marshal.SizeOf(data_x[0])*nNum;
                    IntPtr output_data_ptr = IntPtr.Zero;
                    int size_of_output_data = 0;
                    AlgorithWrapper.GetOutput(m_pAlgInterface, ref output_data_ptr, ref size_of_output_data);
                    if (size_of_output_data == block_size_of_output)
                    {
                        Marshal.Copy(output_data_ptr, data_x, 0, nNum);
                        ResultedData = data_x;

                    }
                }
            }
            else
            {
                // Reports that the parameter file could not be saved.
                retErr = -1;
            }

            return retErr;
        }
    }
}
