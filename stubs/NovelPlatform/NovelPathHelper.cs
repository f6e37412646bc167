// Stand-in for the platform library NovelPathHelper: the program's well-known folders.
using System;
using System.IO;

namespace NovelPathHelper
{
    public static class AlgorithmHelper
    {
        public static string AlgorithmNEMA_TemplatesPath =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlgorithmNEMA_Templates");
    }
}
