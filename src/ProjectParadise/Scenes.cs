namespace ProjectParadise
{
    /// <summary>
    /// Scene names as in the build settings; const so they can be switch labels.
    /// </summary>
    public static class Scenes
    {
        public const string MAIN_SCENE = "01_Main_Scene";
        public const string GAMEPLAY_SCENE = "02_Gameplay_Scene";
    }
}
