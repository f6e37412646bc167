// Stand-in for the platform library Novel3DImageControllerNS: the 3D (MPR) controllers of the image viewer,
// which keep the volume and the centre they are given.
using Novel3DModel;
using NovelImageInterface;
using NovelImageWindowNS;

namespace Novel3DImageControllerNS
{
    public class Novel3DViewController : NovelImageViewController
    {
        public Novel3DVolumeModel VolumeModel { get; private set; }

        public void Set3DVolumeModel(Novel3DVolumeModel model)
        {
            VolumeModel = model;
        }

        protected override INovelGeneralImageController CreateImageController()
        {
            return new NovelMPRImageController();
        }
    }

    public class NovelMPRImageController : INovelGeneralImageController
    {
        public double[] ReconstructedCenter { get; private set; }

        public void SetReconstructedCenter(double x, double y, double z)
        {
            ReconstructedCenter = new double[] { x, y, z };
        }
    }
}
