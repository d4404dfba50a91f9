// Stand-in for Mono.Android's Android.Text (Html.FromHtml: the text of the HTML, with paragraph and line breaks),
// Android.Text.Method (LinkMovementMethod) and Android.Text.Util (Linkify: the web links found in a TextView's text).
using System;
using System.Net;
using System.Text.RegularExpressions;
using Android.Widget;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    [Flags]
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        SeparatorLineBreakParagraph = 1,
        SeparatorLineBreakHeading = 2,
        SeparatorLineBreakListItem = 4,
        SeparatorLineBreakList = 8,
        SeparatorLineBreakDiv = 16,
        SeparatorLineBreakBlockquote = 32,
        OptionUseCssColors = 256
    }

    public static class Html
    {
        sealed class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string _text;

            public Spanned(string text) => _text = text;

            public override string ToString() => _text;
        }

        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = Regex.Replace(source ?? "", @"<\s*br\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<\s*/\s*(p|div|h[1-6]|li|ul|ol|blockquote)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            return new Spanned(WebUtility.HtmlDecode(text).Trim('\n'));
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions
    {
        WebUrls = 1,
        EmailAddresses = 2,
        PhoneNumbers = 4,
        All = 15
    }

    public static class Linkify
    {
        public static bool AddLinks(TextView text, MatchOptions mask)
        {
            text.Links.Clear();
            if ((mask & MatchOptions.WebUrls) != 0)
                foreach (Match match in Regex.Matches(text.Text ?? "", @"(https?://|www\.)[^\s<>""]+"))
                    text.Links.Add(match.Value);
            if ((mask & MatchOptions.EmailAddresses) != 0)
                foreach (Match match in Regex.Matches(text.Text ?? "", @"[\w.+-]+@[\w-]+(\.[\w-]+)+"))
                    text.Links.Add("mailto:" + match.Value);
            return text.Links.Count > 0;
        }
    }
}
