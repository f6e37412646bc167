// Stand-in for the platform library NovelImageObjectNS: the DICOM image objects, here in-memory
// multi-frame images that their creator fills, with their DICOM attributes kept by DICOM keyword.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NovelImageObjectNS
{
    public class NovelImageContainer
    {
        public NovelImageContainer ParentImageContainer { get; set; }
    }

    public class NovelStudy : NovelImageContainer
    {
    }

    public class NovelSeries : NovelImageContainer
    {
    }

    public class NovelFrame
    {
        private readonly Array m_pixelData;

        public NovelFrame(Array pixelData)
        {
            m_pixelData = pixelData;
        }

        public T[] GetPixelData<T>()
        {
            return (T[])m_pixelData;
        }
    }

    public class NovelInstance : NovelImageContainer
    {
        private readonly List<NovelFrame> m_frames = new List<NovelFrame>();
        private readonly Dictionary<string, string> m_attributes = new Dictionary<string, string>();

        public NovelInstance(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public string SOPInstanceUID { get; set; }
        public int Width { get; }
        public int Height { get; }
        public double[] PixelSpacing { get; set; }

        // DICOM 属性（按关键字），多值以 '\' 分隔；不存在时为 null
        public string this[string keyword]
        {
            get { return m_attributes.TryGetValue(keyword, out string value) ? value : null; }
            set { m_attributes[keyword] = value; }
        }

        public string[] GetAttributeValues(string keyword)
        {
            return this[keyword]?.Split('\\');
        }

        public void AddFrame<T>(T[] pixelData)
        {
            m_frames.Add(new NovelFrame(pixelData));
        }

        public int GetFrameCount()
        {
            return m_frames.Count;
        }

        public List<NovelFrame> GetFrame_NM()
        {
            return m_frames;
        }

        public T[] GetPixelData<T>()
        {
            return m_frames.SelectMany(frame => frame.GetPixelData<T>()).ToArray();
        }
    }
}
