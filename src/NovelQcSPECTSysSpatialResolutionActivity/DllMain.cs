/*
 * Exposes a factory entry point that returns a new NovelGFCreator on each call.
 */
using NovelGeneralCreatorNS;

using NovelQcSPECTSysSpatialResolutionActivity;
namespace NovelGeneralFactoryNS
{
    public class DllMain
    {
        public INovelGeneralCreator CreateGFCreator()
        {
            return new NovelGFCreator();
        }
    }
}
