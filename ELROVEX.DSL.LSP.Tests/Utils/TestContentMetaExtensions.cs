/*
 * Returns ActionTitle, else the first CodeActions title, else null, including when meta is null.
 */
namespace ELROVEX.DSL.LSP.Tests.Utils;

public static class TestContentMetaExtensions
{
    public static string GetCodeActionTitle(this TestContentMeta meta)
    {
        return meta?.ActionTitle ?? meta?.CodeActions?.FirstOrDefault()?.Title;
    }
}
