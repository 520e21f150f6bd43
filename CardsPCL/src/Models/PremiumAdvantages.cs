using System.Collections.Generic;
using System.Linq;
using CardsPCL.Localization;

namespace CardsPCL.Models
{
    /// <summary>The premium advantages listed on the premium screen and on its cancel pop-up.</summary>
    public static class PremiumAdvantages
    {
        public static List<string> GetAdvantages() =>
            Enumerable.Range(1, 7).Select(i => TranslationHelper.GetString("premiumAdvantages" + i)).ToList();

        public static List<string> GetAdvantagesOnCancel() =>
            Enumerable.Range(1, 6).Select(i => TranslationHelper.GetString("premiumCancelAdvantages" + i)).ToList();
    }
}
