/*
 * Factory that builds activity objects by class name. GFClassList reports the single supported
 * name, and CreateObject returns a fresh activity for it.
 */
using System.Windows;
using NovelGeneralActivity;
using NovelGeneralCreatorNS;
using NovelProtocolInterface;

namespace NovelQcSPECTSysSpatialResolutionActivity
{
    public class NovelGFCreator : INovelGeneralCreator
    {
        public string[] GFClassList
        {
            get { return supportedClsNames; }
            // Assignments are discarded, so callers cannot change the supported list.
            set { }
        }

        private string[] supportedClsNames = new string[]
        {
            "NovelQcSPECTSysSpatialResolutionActivity"
        };

        public object CreateObject(string strClsName)
        {
            object pObj = null;
            switch (strClsName)
            {
                case "NovelQcSPECTSysSpatialResolutionActivity":
                    {
                        pObj = new NovelQcSPECTSysSpatialResolutionActivity();
                        break;
                    }
            }
            // An unknown name, including null, falls through the switch and yields null.
            return pObj;
        }
    }
}
