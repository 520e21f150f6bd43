/*
 * Holds the location request timeout as a compile-time integer constant.
 */
namespace CardsAndroid.Constants
{
    public class Timeouts
    {
        public const int LocationRequestTimeout = 10;
    }
}
