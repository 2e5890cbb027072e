// Stand-in for the maker's TransformLib library, which is not to be had here; only the member that
// FlipController calls is here.
namespace TransformLib.LibToastLauncher
{
    public static class SessionFinder
    {
        /// <summary>
        /// Answers the session attached to the console. Nothing here is a Windows console session, so
        /// this is Windows' value for "no session attached to the console".
        /// </summary>
        public static uint GetLocalInteractiveSession()
        {
            return 0xFFFFFFFF;
        }
    }
}
