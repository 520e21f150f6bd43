/*
 * Holds layout and limit constants. Because they are const, their values are inlined into callers
 * at compile time, so changing one needs a rebuild of every assembly that uses it.
 */
namespace CardsAndroid.Constants
{
    public class Sizes
    {
        public const int MaxSocialMediaIcons = 6;

        public const float OnboardingAnimationRatio = 1.183761f;
        public const float OnBoardingAnimationWidth = 1170f;
        public const float OnBoardingAnimationMinWidth = 140f;

        public const float ReportAnalyticsWidth = 1170f;

        public const int SmallResolutionHeight = 1280;
    }
}
