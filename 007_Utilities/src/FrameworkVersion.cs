/*
 * Names framework version categories, newest threshold first, then NotFourFive and Unknown.
 */
namespace Utilities
{
    public enum FrameworkVersion
    {
        FourFiveTwoOrLater,
        FourFiveOneOrLater,
        FourFiveOrLater,
        NotFourFive,
        Unknown
    }
}
