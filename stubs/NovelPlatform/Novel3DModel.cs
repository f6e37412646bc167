// Stand-in for the platform library Novel3DModel: the volume that the 3D views show, kept slice by slice.
namespace Novel3DModel
{
    public class Novel3DVolumeModel
    {
        private readonly short[][] m_slices;

        public Novel3DVolumeModel(int width, int height, ushort frameCount, ushort bitsAllocated, ushort bitsStored, bool isSigned, bool isLittleEndian)
        {
            m_slices = new short[frameCount][];
        }

        public void SetImageData(short[] data, int frame)
        {
            m_slices[frame] = data;
        }
    }
}
