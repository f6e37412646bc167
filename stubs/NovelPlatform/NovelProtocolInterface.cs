// Stand-in for the platform library NovelProtocolInterface: the interfaces between the QC program,
// its activities and their panels, with the plain data pipe that the host fills.
namespace NovelProtocolInterface
{
    public interface INovelActivity
    {
    }

    public interface INovelActivityDisplayWidget
    {
        INovelActivity Activity { get; set; }
        void Show(bool bShow);
        void UpdatePanel(string updateContent);
    }

    public class NovelActivityDataSource
    {
        public object DataBody { get; set; }
    }

    public interface INovelActivityDataPipesInterface
    {
        NovelActivityDataSource DataSource { get; }
    }

    public class NovelActivityDataPipe : INovelActivityDataPipesInterface
    {
        public NovelActivityDataSource DataSource { get; } = new NovelActivityDataSource();
    }
}
