// Stand-in for the platform library NovelGeneralFactoryNS: the factory that makes the platform's views and,
// through the DllMain of each plug-in assembly in the program's folder, the plug-ins' objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NovelGeneralCreatorNS;
using NovelImageWindowNS;

namespace NovelGeneralFactoryNS
{
    public class NovelGeneralFactory
    {
        private static readonly NovelGeneralFactory s_instance = new NovelGeneralFactory();
        private List<INovelGeneralCreator> m_creators = null;

        public static NovelGeneralFactory Instance()
        {
            return s_instance;
        }

        public object CreateObject(string strClsName)
        {
            if (strClsName == "NovelVirtualImageView")
            {
                return CreateVirtualImageView();
            }
            if (m_creators == null)
            {
                m_creators = LoadCreators();
            }
            INovelGeneralCreator creator = m_creators.FirstOrDefault(c => c.GFClassList?.Contains(strClsName) == true);
            return creator?.CreateObject(strClsName);
        }

        // 单独成方法：WPF 类型只在真正创建视图时才加载
        private static object CreateVirtualImageView()
        {
            return new NovelVirtualImageView(new NovelImageViewController());
        }

        // 在程序目录的程序集中查找 NovelGeneralFactoryNS.DllMain
        private static List<INovelGeneralCreator> LoadCreators()
        {
            List<INovelGeneralCreator> creators = new List<INovelGeneralCreator>();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")))
            {
                Type dllMain;
                try
                {
                    dllMain = Assembly.LoadFrom(file).GetType("NovelGeneralFactoryNS.DllMain");
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                if (dllMain != null)
                {
                    object main = Activator.CreateInstance(dllMain);
                    creators.Add((INovelGeneralCreator)dllMain.GetMethod("CreateGFCreator").Invoke(main, null));
                }
            }
            return creators;
        }
    }
}
