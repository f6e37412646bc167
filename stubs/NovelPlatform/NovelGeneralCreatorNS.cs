// Stand-in for the platform library NovelGeneralCreatorNS: the creator that each plug-in's DllMain hands out.
namespace NovelGeneralCreatorNS
{
    public interface INovelGeneralCreator
    {
        string[] GFClassList { get; set; }
        object CreateObject(string strClsName);
    }
}
