namespace Localization
{
    internal static class PanelStrings
    {
        internal static string PanelCategoryName() => "XGJKKZpaidanjiaoben";
        internal static string ErrorLoadingPlugin() => "加载插件失败: ";
    }
}
