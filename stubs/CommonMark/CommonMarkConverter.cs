// Stand-in for CommonMark.NET's converter: Markdown to HTML is done by the served Markdig package.
namespace CommonMark
{
    public static class CommonMarkConverter
    {
        public static string Convert(string source) => source == null ? null : Markdig.Markdown.ToHtml(source);
    }
}
