// Stand-in for the maker's Utility library: common result codes. Callers compare the long results
// of the program's device calls with them.
namespace Utility
{
    public static class Error
    {
        /// <summary>
        /// Success, the same value as the device calls' success code.
        /// </summary>
        public const long S_OK = 0;
    }
}
