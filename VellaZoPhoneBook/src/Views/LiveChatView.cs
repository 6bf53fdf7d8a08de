/*
 * Live chat page that, once InitChat is called, replaces its content with a web view hosting a
 * chat widget. The HTML loads jQuery, loads the widget script, then pre-fills the visitor's name
 * and email from shared data, escaped for a single-quoted script string. The body shows
 * operating-hours text fetched from the app service. Neither the constructor nor OnAppearing calls
 * InitChat, so until it runs the page shows only what its markup defines.
 */
using System;
using VellaZo.PhoneBook.Controls;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using ZENLANIX.Client.Shared;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class LiveChatView : BaseContentView
    {
        private WebView _webview;
        public LiveChatView()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.CurrentPage = this;
            DependencyService.Get<IAnalyticsService>()?.TrackPage(this.Title);
        }

        /// <summary>
        /// Makes a value safe to place inside a single-quoted string in the inline script; null or
        /// empty input is returned as is.
        /// </summary>
        private static string EscapeForScript(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // Backslashes are doubled first so the backslashes added by the later replacements are
            // not doubled again; for example, O'Neil becomes O\'Neil. Replacing "<" with \x3C
            // keeps a value containing "</script>" from closing the script block early.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("<", "\\x3C");
        }

        public async void InitChat()
        {
            // The hours text is awaited before any HTML is built, so the page only changes once it
            // has arrived.
            var hoursInfo = await App.Instance.Svc.GetITOperatingHours();

            var html = new HtmlWebViewSource();
            html.Html = @"
<!DOCTYPE html>
<html lang=""en"">

<head>

    <meta charset=""utf-8"">
    <meta http-equiv=""X-UA-Compatible"" content=""IE=edge"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1"">
    <meta name=""description"" content="""">
    <meta name=""author"" content="""">

    <title>Chat</title>

    <script src=""https://ajax.googleapis.com/ajax/libs/jquery/2.2.4/jquery.min.js""></script>

    <!--Start of Zopim Live Chat Script-->
    <script type=""text/javascript"">

$.noConflict();

//			window.$zopim||(function(d,s){var z=$zopim=function(c){
//			z._.push(c)},$=z.s=
//			d.createElement(s),e=d.getElementsByTagName(s)[0];z.set=function(o){z.set.
//			_.push(o)};z._=[];z.set._=[];$.async=!0;$.setAttribute('charset','utf-8');
//			$.src='//v2.zopim.com/?YOUR_ZOPIM_ACCOUNT_KEY'; z.t = +new Date; $.
//			type='text/javascript';e.parentNode.insertBefore($,e)})(document,'script');

			window.$zopim || (function (d, s)
            {
                var z = $zopim = function (c)
                {
                    z._.push(c)
                },
                $ = z.s = d.createElement(s),
                e = d.getElementsByTagName(s)[0];
                z.set = function (o)
                {
                    z.set._.push(o)
                };
                z._ = [];
                z.set._ = [];
                $.async = !0;
                $.setAttribute('charset', 'utf-8');
                $.src = 'https://v2.zopim.com/?YOUR_ZOPIM_ACCOUNT_KEY';
                z.t = +new Date;
                $.type = 'text/javascript';
                e.parentNode.insertBefore($, e)
            })(document, 'script');

			$zopim(function () {
			    $zopim.livechat.setName('" + EscapeForScript(SharedData.InferredName) + @"');
                $zopim.livechat.setEmail('" + EscapeForScript(SharedData.UserEmail) + @"');
			});
    </script>
    <!--End of Zopim Live Chat Script-->
</head>

<body>
    <Center>
" + hoursInfo + @"
    </Center>
</body>
</html>";

            // Setting Content replaces the whole page layout with the web view.
            _webview = new WebView() { Source = html, };
            this.Content = _webview;
        }
    }
}
