namespace GalreBex
{
    /// <summary>
    /// The app's colour roles; each value is the colorID of its row in the color table.
    /// </summary>
    public enum AppColor
    {
        MenuHeader = 1,
        MenuBackground = 2,
        MenuText = 3,
        ActionBarText = 4,
        ActionBarBackground = 5,
        TextEntry = 6,
        TextEntryPlaceholder = 7,
        ListPageBackground = 8,
        ListPageText = 9,
        RefreshSpinner = 10,
        TextHighlighter = 11,
        ButtonPositiveText = 12,
        ButtonPositive = 13,
        ButtonNegativeText = 14,
        ButtonNegative = 15,
        DefaultButtonText = 16,
        DefaultButton = 17,
        DefaultText = 18,
        DefaultBackground = 19,
        DefaultBrand = 20,
        DefaultLightBrand = 21,
        DefaultActive = 22,
        DefaultInactive = 23,
        DefaultLight = 24,
        DefaultDark = 25
    }
}
