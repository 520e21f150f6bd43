/*
 * Validates what a user types for a social network profile, chosen by a header string, and turns
 * it into a normalized link or identifier. The validators share the _nickname field. Each one
 * leaves the extracted nickname or number there, and JoinIdAndLink then prepends the network's
 * base address. A validation call must therefore come before joining, and interleaved calls on one
 * instance overwrite each other's result. Many networks accept either a bare nickname or a profile
 * link cut down to the part after the domain; phone-based ones normalize a number instead.
 */
using Acr.UserDialogs;
using CardsPCL.Extension;
using SolroBex.Common.HTTP.Extension;
using CardsPCL.Localization;
using System;
using System.Text.RegularExpressions;

namespace CardsPCL.Validators
{
    public class SocialNetworksValidator
    {
        /// <summary>
        /// Every regex call here that passes these options also passes a two-second timeout, past
        /// which .NET throws RegexMatchTimeoutException.
        /// </summary>
        RegexOptions _regexOptions = RegexOptions.None;
        /// <summary>
        /// Holds the last extracted nickname or normalized number. The checkers below write it,
        /// JoinIdAndLink and NicknameValidation read it, and some failures leave the raw trimmed
        /// text in it.
        /// </summary>
        private string _nickname;

        public bool NicknameChecker(string input)
        {
            // An empty input gives an empty nickname, which NicknameValidation then rejects.
            if (input.StartsWith('@'))
                input = input.Substring(1);

            if (!Regex.IsMatch(input.ToLower(), "^[a-zA-Z0-9_\\.-]*$", _regexOptions, TimeSpan.FromSeconds(2)))
                return false;

            _nickname = input;
            return true;
        }

        /// <summary>
        /// Headers without a case here, such as YouTube or Дзен, return the bare _nickname;
        /// otherwise the network's base address is prefixed, so Telegram with "john_doe" gives the
        /// Telegram base address followed by john_doe.
        /// </summary>
        public string JoinIdAndLink(string header)
        {
            var res = _nickname;

            switch (header)
            {
                case "Facebook":
                    res = "https://www.facebook.com/" + _nickname;
                    break;
                case "Linkedin":
                    res = "https://www.linkedin.com/" + _nickname;
                    break;
                case "Telegram":
                    res = "https://t.me/" + _nickname;
                    break;
                case "WhatsApp":
                    res = "https://wa.me/" + _nickname;
                    break;
                case "Instagram":
                    res = "https://www.instagram.com/" + _nickname;
                    break;
                case "Vkontakte":
                    res = "https://vk.com/" + _nickname;
                    break;
                case "Viber":
                    res = "viber://contact?number=" + _nickname;
                    break;
                case "Skype":
                    res = "https://join.skype.com/invite/" + _nickname;
                    break;
                case "X":
                    res = "https://twitter.com/" + _nickname;
                    break;
                case "Одноклассники":
                    res = "https://ok.ru/" + _nickname;
                    break;
                case "TikTok":
                    res = "https://www.tiktok.com/@" + _nickname;
                    break;
                case "ICQ":
                    res = "https://icq.im/" + _nickname;
                    break;
                case "TenChat":
                    res = "https://tenchat.ru/" + _nickname;
                    break;
            }


            return res;
        }

        /// <summary>
        /// Ввод социальной соц. сети в Карточку пользователя
        /// </summary>
        public (string newInput, bool isValid) InputValidation(string header, string input)
        {
            var res = "";

            switch (header)
            {
                case "Telegram":
                    if (TelegramIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                case "Facebook":
                    if (FacebookIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                case "Linkedin":
                    if (LinkedinIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                case "WhatsApp":
                    if (WhatsAppIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                case "Vkontakte":
                    if (VkIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                case "Instagram":
                    if (InstagramIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                case "Viber":
                    if (ViberIsValid(input))
                    {
                        res = JoinIdAndLink(header);
                    }
                    else
                        goto UserError;
                    break;
                case "Skype":
                    if (SkypeIsValid(input))
                    {
                        // Skype and YouTube input is returned exactly as typed, untrimmed, and
                        // JoinIdAndLink is not used for it.
                        res = input;
                    }
                    else
                        goto UserError;
                    break;
                case "YouTube":
                    if (YouTubeValidation(input))
                    {
                        res = input;
                    }
                    else
                        goto UserError;
                    break;
                case "X":
                    if (TwitterIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                case "TikTok":
                    if (TikTokIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                case "Одноклассники":
                    if (OdnoklassnikiIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                case "ICQ":
                    if (ICQIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                case "Дзен":
                    // The ref call rewrites input to the canonical Dzen address, and even on
                    // failure it leaves the text trimmed, which is what UserError then returns.
                    if (YandexZenValidation(ref input))
                    {
                        res = input;
                    }
                    else
                        goto UserError;
                    break;
                case "TenChat":
                    if (TenChatIsValid(input))
                        res = JoinIdAndLink(header);
                    else
                        goto UserError;
                    break;
                // Headers without a case, such as an empty one, are treated as invalid input.
                default:
                    goto UserError;
            }

            return (res, true);

            UserError:
            {
                // The alert is shown from here, so callers only need the flag; the returned text
                // is the input unchanged (trimmed for Дзен).
                UserDialogs.Instance.Alert(TranslationHelper.GetString("wrongDataFormat"), TranslationHelper.GetString("error"), TranslationHelper.GetString("ok"));
                return (input, false);
            }
        }

        /// <summary>
        /// Removes brackets, hyphens and whitespace, then normalizes to an international form. "8
        /// (912) 345-67-89" becomes "89123456789", which has 11 characters and a leading 8, so it
        /// is stored as "+79123456789". "79123456789" gets a plus prefix, and a number already
        /// starting with + is kept.
        /// </summary>
        public bool NumberChecker(string input)
        {
            input = Regex.Replace(input, "\\(|\\)|-|\\s", "");

            if (!PhoneValidator.IsValidChars(input))
                return false;
            else if (input.StartsWith('8') && input.Length == 11)
            {
                _nickname = "+7" + input.Substring(1);
                return true;
            }
            else if (!input.StartsWith('+'))
            {
                _nickname = "+" + input;
                return true;
            }
            else
            {
                _nickname = input;
                return true;
            }
        }

        private bool UrlAndEtNicknamePatternValidation(string input, string matchPattern, string replacePattern, int min)
        {
            if (input.IsNullOrEmpty())
                return false;

            var s = RemoveSpacesAndSlashesFromLink(input);

            switch (NicknameChecker(s))
            {
                case true:
                    return NicknameValidation(min);

                default:
                    if (Regex.IsMatch(s, matchPattern))
                    {
                        _nickname = Regex.Replace(s, replacePattern, "", _regexOptions, TimeSpan.FromSeconds(2));
                        return NicknameValidation(min);
                    }

                    // Text that is neither a nickname nor a matching link fails, leaving the
                    // trimmed text in _nickname.
                    _nickname = s;
                    return false;
            }
        }

        /// <summary>
        /// Link variant for phone-based networks: after trimming and removing a matching link
        /// prefix, NumberChecker decides validity and leaves the normalized number in _nickname.
        /// </summary>
        private bool UrlAndNumberPatternValidation(string input, string matchPattern, string replacePattern)
        {
            if (input.IsNullOrEmpty())
                return false;

            _nickname = RemoveSpacesAndSlashesFromLink(input);

            if (Regex.IsMatch(_nickname, matchPattern))
                _nickname = Regex.Replace(_nickname, replacePattern, "", _regexOptions, TimeSpan.FromSeconds(2));

            return NumberChecker(_nickname);
        }

        private bool YouTubeValidation(string input)
        {
            input = RemoveSpacesAndSlashesFromLink(input);
            // Only channel, c/, user or @-handle addresses are accepted, compared in lower case.
            return !input.IsNullOrEmpty() && Regex.IsMatch(input.ToLower(), "(youtube\\.com/channel/|youtube\\.com/c/|youtube\\.com/user/|youtube\\.com/@)", _regexOptions, TimeSpan.FromSeconds(2));
        }

        private bool TelegramIsValid(string input)
        {
            return UrlAndEtNicknamePatternValidation(input, "(t\\.me/)|(tg://resolve\\?domain=)", "(.*t\\.me/|tg://resolve\\?domain=)", 5);
        }

        private bool FacebookIsValid(string input)
        {
            // Profile-ID links carry a query string that NicknameChecker would reject, so they
            // take a separate path; other input needs at least 4 characters.
            if (!input.Contains("profile.php?id="))
                return UrlAndEtNicknamePatternValidation(input, "(fb\\.com/|fb\\.me/|facebook\\.com/)", "(.*fb\\.com/|.*fb\\.me/|.*facebook\\.com/)", 4);

            // Drops everything from the last '&', e.g. the mibextid parameter after the id.
            if (input.Contains("&mibextid="))
                input = input.Remove(input.LastIndexOf('&'));

            bool res = UrlAndEtNicknamePatternValidation(input, "(facebook\\.com/profile\\.php\\?id=)", ".*facebook\\.com/profile\\.php\\?id=", 4);

            // The prefix lets JoinIdAndLink build a profile-ID address instead of a username one,
            // so "...profile.php?id=100012345" ends as "profile.php?id=100012345".
            if (res)
                _nickname = "profile.php?id=" + _nickname;

            return res;
        }

        private bool VkIsValid(string input)
        {
            return UrlAndEtNicknamePatternValidation(input, "(vk\\.com/)", "(.*vk\\.com/)", 5);
        }

        private bool ICQIsValid(string input)
        {
            return UrlAndEtNicknamePatternValidation(input, "(icq\\.im/)", "(.*icq\\.im/)", 2);
        }

        private bool TenChatIsValid(string input)
        {
            // Drops any query string before validating, so shared links with trailing parameters
            // can still pass.
            string url = input?.Split('?', StringSplitOptions.None)?[0];
            return UrlAndEtNicknamePatternValidation(url, "(tenchat\\.ru/)", "(.*tenchat\\.ru/)", 2);
        }

        private bool SkypeIsValid(string input)
        {
            input = RemoveSpacesAndSlashesFromLink(input);
            return !input.IsNullOrEmpty() && Regex.IsMatch(input.ToLower(), "(join\\.skype\\.com/invite/)", _regexOptions, TimeSpan.FromSeconds(2));
        }

        private bool LinkedinIsValid(string input)
        {
            if (input.IsNullOrEmpty())
                return false;

            return input.Contains("company/")
            ? CheckLinkedInOnValid(input, "linkedin\\.com/company/", ".*linkedin\\.com/company/", "company/")
            : CheckLinkedInOnValid(input, "(linkedin\\.com/in/)", "(.*linkedin\\.com/in/)", "in/");
        }

        /// <summary>
        /// Unlike the generic helpers, this accepts no bare nickname: the raw input must already
        /// match the link pattern. The part after it must be a valid nickname of 4 to 32
        /// characters, and the path prefix is restored, so ".../in/jane-doe/" ends as
        /// "in/jane-doe".
        /// </summary>
        private bool CheckLinkedInOnValid(string input, string matchPattern, string replacePattern, string headerPattern)
        {
            if (!Regex.IsMatch(input, matchPattern))
                return false;

            _nickname = Regex.Replace(RemoveSpacesAndSlashesFromLink(input), replacePattern, "", _regexOptions, TimeSpan.FromSeconds(2));

            if (!NicknameValidation(4))
                return false;

            _nickname = headerPattern + _nickname;

            return true;
        }

        private bool TwitterIsValid(string input)
        {
            // Accepts handles of 1 to 32 characters, either bare or as a link.
            return UrlAndEtNicknamePatternValidation(input, "(twitter\\.com/|t\\.co/)", "(.*twitter\\.com/|.*t\\.co/)", 1);
        }

        private bool InstagramIsValid(string input)
        {
            string url = input?.Split('?', StringSplitOptions.None)?[0];
            return UrlAndEtNicknamePatternValidation(url, "(instagram\\.com/)", "(.*instagram\\.com/)", 1);
        }

        private bool ViberIsValid(string input)
        {
            // Decoding %2B first lets the number pass the phone pattern, which rejects '%'.
            input = Regex.Replace(input, "%2B", "+");
            bool resultForPreValidation = UrlAndNumberPatternValidation(input, "(.*viber://contact\\?number=)|(.*viber://chat\\?number=)", "(.*viber://contact\\?number=)|(.*viber://chat\\?number=)");
            // The plus is re-encoded because JoinIdAndLink appends the number to a query string,
            // where a raw '+' would read as a space; a chat link with "%2B79123456789" ends as
            // "%2B79123456789".
            if (resultForPreValidation)
                _nickname = Regex.Replace(_nickname, "\\+", "%2B");

            return resultForPreValidation;
        }

        private bool WhatsAppIsValid(string input)
        {
            input = PhoneValidator.DeleteNotValidChars(input);
            return UrlAndNumberPatternValidation(input, "(wa\\.me/)|(api\\.whatsapp\\.com/send\\?phone=)", "(.*wa\\.me/)|(.*api\\.whatsapp\\.com/send\\?phone=");
        }

        private bool TikTokIsValid(string input)
        {
            // Strips a trailing query that starts with "?_"; at least 2 characters must remain
            // after the @ path.
            input = Regex.Replace(input, "\\?_.*", "");
            return UrlAndEtNicknamePatternValidation(input, "tiktok\\.com/@", ".*tiktok\\.com/@", 2);
        }

        /// <summary>
        /// Own variant of the nickname-or-link check. Bare nicknames need 3 to 32 characters, while
        /// the part after the domain may also contain '/' but not '-' and needs 2 to 32, so
        /// "ok.ru/profile/123" yields the accepted "profile/123".
        /// </summary>
        private bool OdnoklassnikiIsValid(string input)
        {
            if (input.IsNullOrEmpty())
                return false;

            var s = RemoveSpacesAndSlashesFromLink(input);

            switch (NicknameChecker(s))
            {
                case true:
                    return NicknameValidation(3);

                default:
                    if (Regex.IsMatch(s, "ok\\.ru/"))
                    {
                        _nickname = Regex.Replace(s, ".*ok\\.ru/", "", _regexOptions, TimeSpan.FromSeconds(2));
                        if (Regex.IsMatch(_nickname.ToLower(), "^[a-zA-Z0-9_\\./]*$", _regexOptions, TimeSpan.FromSeconds(2)) && _nickname.ToLower().Length >= 2 && _nickname.ToLower().Length <= 32)
                            return true;

                        return false;
                    }

                    _nickname = s;
                    return false;
            }
        }

        /// <summary>
        /// Accepts links on either Dzen domain and rewrites everything through the domain to the
        /// current base address, so links on the old and the new domain normalize to the same form.
        /// </summary>
        private bool YandexZenValidation(ref string input)
        {
            input = RemoveSpacesAndSlashesFromLink(input);
            bool res = Regex.IsMatch(input.ToLower(), "(zen\\.yandex\\.ru/)|(dzen\\.ru/)", _regexOptions, TimeSpan.FromSeconds(2));

            if (input.IsNullOrEmpty() || !res) return false;

            input = Regex.Replace(input, "(.*zen\\.yandex\\.ru/)|(.*dzen\\.ru/)", "https://dzen.ru/");

            return true;
        }

        /// <summary>
        /// Rechecks the character set and requires min to 32 characters; an empty nickname always
        /// fails because every minimum used here is at least 1.
        /// </summary>
        private bool NicknameValidation(int min)
        {
            return Regex.IsMatch(_nickname.ToLower(), "^[a-zA-Z0-9_\\.-]*$", _regexOptions, TimeSpan.FromSeconds(2)) && _nickname.ToLower().Length >= min && _nickname.ToLower().Length <= 32;
        }

        /// <summary>
        /// Trims spaces and slashes only at the ends: " t.me/x/ " becomes "t.me/x", while inner
        /// slashes stay.
        /// </summary>
        private static string RemoveSpacesAndSlashesFromLink(string input)
        {
            return input.Trim("/ ".ToCharArray());
        }
    }
}
