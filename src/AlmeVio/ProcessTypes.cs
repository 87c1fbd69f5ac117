namespace AlmeVio
{
    /// <summary>
    /// The host OS codes of PredefinedElements, under the names the version checks use.
    /// </summary>
    public static class ProcessTypes
    {
        public const int Win = PredefinedElements.Windows;
        public const int OSX = PredefinedElements.Mac;
        public const int ANDROID = PredefinedElements.Android;
        public const int NATIVE_IOS = PredefinedElements.IOS;
    }
}
