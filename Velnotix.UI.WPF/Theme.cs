namespace Velnotix.UI.WPF
{
    /// <summary>
    /// Theme state shared by the screens: InProgress is true while a capture session runs.
    /// </summary>
    public static class Theme
    {
        public static bool InProgress { get; set; }
    }
}
