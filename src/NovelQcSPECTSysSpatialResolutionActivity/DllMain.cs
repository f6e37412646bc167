using NovelGeneralCreatorNS;

using NovelQcSPECTSysSpatialResolutionActivity;
namespace NovelGeneralFactoryNS
{
    public class DllMain
    {
        public INovelGeneralCreator CreateGFCreator()
        {
            NovelGFCreator gfc = new NovelGFCreator();
            return gfc;
        }
    }
}
