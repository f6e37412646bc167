/*
 * Runs a two-step activity. The first step collects a projection instance and the first
 * reconstructed instance from two input pipes and asks the display to show them. The second step
 * runs the process unit's calculation, then either refreshes the display or pops up a bilingual
 * error message looked up by the returned code. The constructor loads the algorithm DLL and
 * registers the steps in the order the step indices in DataProcessingStep expect. Panel commands
 * either restart the calculation step or are forwarded to the panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AlgorithCSWrapper;
using NovelGeneralActivity;
using NovelImageObjectNS;
using NovelProtocolInterface;

namespace NovelQcSPECTSysSpatialResolutionActivity
{
    internal class CoreDefine
    {
        /// <summary>
        /// Maps result codes from SSRProcessUnit.calculate to a pair of messages, Chinese in Item1
        /// and English in Item2. Code 0 means success, so it is never shown as an error.
        /// </summary>
        public static Dictionary<int, Tuple<string, string>> ErrorCodeMapper { get; } = new Dictionary<int, Tuple<string, string>>()
        {
            {1617887232, Tuple.Create("无法打开参数文件", "Can not open basic parameter file") },
            {1617887233, Tuple.Create("无法打开数据文件", "Can not open data file") },
            {1617887234, Tuple.Create("配置参数读取出现问题", "Configuration parameter reading problem") },
            {1617887235, Tuple.Create("输入断层图像为空", "The input slice image is empty") },
            {1617887236, Tuple.Create("无散射情况下，制作Transver切片图像失败", "Failed to make transver slice image (Without scattering)") },
            {1617887237, Tuple.Create("无散射情况下，获取所有点源的ROI图像失败", "Failed to get ROI images for all point sources (Without scattering)") },
            {1617887238, Tuple.Create("无散射情况下，点源的ROI图像个数小于6", "The number of ROI images of point source is less than 6 (Without scattering)") },
            {1617887239, Tuple.Create("无散射情况下，中心水平方向没有找到峰信息，计算失败", "No peak information was found in the horizontal direction of the center, and the calculation failed (Without scattering)") },
            {1617887240, Tuple.Create("无散射情况下，外围水平方向没有找到峰信息，计算失败", "No peak information was found in the peripheral horizontal direction, and the calculation failed (Without scattering)") },
            {1617887241, Tuple.Create("无散射情况下，外围竖直方向没有找到峰信息，计算失败", "No peak information was found in the vertical direction of the periphery, and the calculation failed (Without scattering)") },
            {1617887242, Tuple.Create("有散射情况下，制作三个轴位图像失败", "Failed to make three axial images") },
            {1617887243, Tuple.Create("有散射情况下，横断位切片点源局部ROI区域定计算失败", "The calculation of local ROI region of point source in transverse section slice failed (With scattering)") },
            {1617887244, Tuple.Create("有散射情况下，矢状位切片点源局部ROI区域定计算失败", "The calculation of local ROI region of point source in sagittal slice failed (With scattering)") },
            {1617887245, Tuple.Create("有散射情况下，冠状位切片点源局部ROI区域定计算失败", "The calculation of local ROI region of point source in coronal slice failed (With scattering)") },
            {1617887246, Tuple.Create("有散射情况下，外围水平方向没有找到峰信息，计算失败", "No peak information was found in the peripheral horizontal direction, and the calculation failed (With scattering)") },
            {1617887247, Tuple.Create("有散射情况下，外围竖直方向没有找到峰信息，计算失败", "No peak information was found in the vertical direction of the periphery, and the calculation failed (With scattering)") },
            {1617887248, Tuple.Create("有散射情况下，外围Z方向没有找到峰信息，计算失败", "No peak information was found in peripheral Z direction, calculation failed (With scattering)") },
            {1617887249, Tuple.Create("有散射情况下，中心XY方向没有找到峰信息，计算失败", "No peak information was found in the center XY direction, and the calculation failed (With scattering)") },
            {1617887250, Tuple.Create("有散射情况下，中心Z方向没有找到峰信息，计算失败", "No peak information was found in the center Z direction, and the calculation failed (With scattering)") },
            {0, Tuple.Create("成功计算该指标", "The index was calculated successfully") },
            {1, Tuple.Create("不在空闲状态，没有准备好", "Not in idle state, not ready") },
            {-1, Tuple.Create("参数文件保存失败", "failed to prepare param file") }
        };
    };

    /// <summary>
    /// Command and step identifiers shared with the display panel. UpdateImage and Calc name
    /// processing steps, while ReCalc is only a panel command.
    /// </summary>
    public class CoreActivityDefine
    {
        public const string UpdateImage = "Update_Image";
        public const string Calc = "Calc";
        public const string ReCalc = "ReCalc";
    }

    public class NovelQcSPECTSysSpatialResolutionActivity : NovelGeneralActivity.NovelGeneralActivity
    {
        public NovelInstance ProjectionInstance => m_instProjection;
        public NovelInstance ReconedInstance => m_instReconed;
        public SSRProcessUnit ProcessUnit => m_processunit;
        public override string ActivityName => "NovelQcSPECTSysSpatialResolutionActivity";

        private NovelInstance m_instProjection = null;
        private NovelInstance m_instReconed = null;
        private SSRProcessUnit m_processunit = new SSRProcessUnit();
        protected Core core = new Core();

        /// <summary>
        /// Throws if the QualityControlIndex DLL cannot be initialised, so a failed load leaves no
        /// activity object behind.
        /// </summary>
        public NovelQcSPECTSysSpatialResolutionActivity() : base()
        {
            if (!AlgorithWrapper.InitDll("QualityControlIndex"))
            {
                throw new Exception("QC AlgorithWrapper init failed");
            }

            // Registration order sets the step indices: UpdateImage becomes step 0 and Calc
            // becomes step 1, matching the cases in DataProcessingStep and the RestartStep(1, ...)
            // call.
            _activityProcessingStep.Add(new ActivityProcessingStep(CoreActivityDefine.UpdateImage));
            _activityProcessingStep.Add(new ActivityProcessingStep(CoreActivityDefine.Calc));
        }

        public override int Init()
        {
            int ret = base.Init();
            // The Core widget is attached and linked back to this activity only when base
            // initialisation returns 0; a nonzero code is passed through unchanged.
            if (ret == 0)
            {
                _ActivityDisplayWidget = core;
                _ActivityDisplayWidget.Activity = this;
            }
            return ret;
        }

        public override void Uninit()
        {
            m_processunit.UnLoad();
            AlgorithWrapper.UnloadDll();
        }

        protected override int DataProcessingStep()
        {
            switch (_currentProcessingStepIndex)
            {
                case 0:
                {
                    // Both pipes are needed, so with fewer than two inputs nothing is loaded. The
                    // step still falls through to the base step processing.
                    if (Inputers.Count > 1)
                    {
                        // Using 'as' yields null when a pipe carries another type, and then the
                        // update below is skipped. The projection field is overwritten every run,
                        // so it can become null.
                        m_instProjection = ((INovelActivityDataPipesInterface) Inputers[0])?.DataSource
                            ?.DataBody as NovelInstance;
                        List<NovelInstance> recons = ((INovelActivityDataPipesInterface) Inputers[1])?.DataSource
                            ?.DataBody as List<NovelInstance>;
                        // Only the first reconstructed instance is kept. An empty or null list
                        // leaves any earlier value in m_instReconed untouched.
                        if (recons?.Count > 0)
                        {
                            m_instReconed = recons[0];
                        }

                        if (m_instProjection != null && m_instReconed != null)
                        {
                            ActivityDisplayWidget.UpdatePanel(CoreActivityDefine.UpdateImage);
                        }
                    }

                    break;
                }
                case 1:
                {
                    // If either instance is missing, the calculation is silently skipped.
                    if (m_instProjection != null && m_instReconed != null)
                    {
                        // A code of 0 refreshes the panel with the results. Any other code is
                        // reported in a message box, for example 1617887235 shows the "input slice
                        // image is empty" pair. Codes missing from the map show their raw number
                        // instead.
                        int code = m_processunit.calculate();
                        if (code == 0)
                        {
                            ActivityDisplayWidget.UpdatePanel(CoreActivityDefine.Calc);
                        }
                        else
                        {
                            if (CoreDefine.ErrorCodeMapper.ContainsKey(code))
                            {
                                MessageBox.Show(CoreDefine.ErrorCodeMapper[code].Item1 + "\n" + CoreDefine.ErrorCodeMapper[code].Item2);
                            }
                            else
                            {
                                MessageBox.Show($"Unknown ErrorCode: {code}");
                            }
                        }
                    }

                    break;
                }
            }

            // Every branch, including failures, ends by delegating to the base step handling.
            return base.DataProcessingStep();
        }

        public override bool ReadActivityParam(string strParamFolderPath)
        {
            return true;
        }

        public override int OnCustomPanelCommand(string strCommandID, object value)
        {
            // ReCalc reruns step 1, the calculation, with the inputs already loaded.
            if (strCommandID == CoreActivityDefine.ReCalc)
            {
                RestartStep(1, null);
            }

            // Every other command is forwarded to the panel by its ID. All commands, ReCalc
            // included, are then passed to the base handler.
            if (strCommandID != CoreActivityDefine.ReCalc)
            {
                ActivityDisplayWidget.UpdatePanel(strCommandID);
            }
            return base.OnCustomPanelCommand(strCommandID, value);
        }
    }
}
