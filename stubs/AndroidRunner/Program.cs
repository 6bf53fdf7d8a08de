// Runner for the Android stand-in: launches the app's MainLauncher activity as Android does, prints each page and dialog, and takes line commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using ExpandableListView = Android.Widget.ExpandableListView;
using IExpandableListAdapter = Android.Widget.IExpandableListAdapter;
using RadioButton = Android.Widget.RadioButton;
using RadioGroup = Android.Widget.RadioGroup;
using TextView = Android.Widget.TextView;
using Intent = Android.Content.Intent;
using AndroidStandIn;
using Xamarin.Forms;
using AView = Android.Views.View;

static class Program
{
    sealed class Item { public string Text; public Action Tap; public Action<string> Type; }

    static List<Item> items = new List<Item>();

    static int Main(string[] args)
    {
        var files = args.Where(a => !a.StartsWith("--")).ToList();
        if (files.Count == 0)
        {
            Console.Error.WriteLine("usage: AndroidRunner <app.dll> [data dir] [--tablet] [--ios] [--mobile|--offline] [--ospin] [--installed=PACKAGE,...] [--alert=N]");
            return 2;
        }
        var appPath = Path.GetFullPath(files[0]);
        var appDir = Path.GetDirectoryName(appPath);
        AssemblyLoadContext.Default.Resolving += (context, name) =>
        {
            var file = Path.Combine(appDir, name.Name + ".dll");
            return File.Exists(file) ? context.LoadFromAssemblyPath(file) : null;
        };
        var dataDir = files.Count > 1 ? files[1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".androidstandin", Path.GetFileNameWithoutExtension(appPath));
        Host.Reset(dataDir);
        if (args.Contains("--tablet")) Host.Idiom = TargetIdiom.Tablet;
        if (args.Contains("--ios")) Host.Platform = Device.iOS;
        if (args.Contains("--mobile")) Host.Network = HostNetwork.Mobile;
        if (args.Contains("--offline")) Host.Network = HostNetwork.None;
        Host.OsPin = args.Contains("--ospin");
        Host.InstalledPackages.UnionWith(Option(args, "--installed=")?.Split(',') ?? new string[0]);
        Host.Logged += line => Console.WriteLine("> " + line);
        Console.WriteLine("device storage: " + Host.DataDir);

        var app = AssemblyLoadContext.Default.LoadFromAssemblyPath(appPath);
        // A tapped alert notification starts or reaches the activity with the alert's ID as the app's Config names the extra.
        Intent AlertNotification(string id) => new Intent().PutExtra((string)app.GetTypes().Single(t => t.Name == "Config").GetField("ExtraKeys_AlertId").GetValue(null), long.Parse(id));
        var alert = Option(args, "--alert=");
        Host.Start(app, alert == null ? null : AlertNotification(alert));
        Settle();
        Console.WriteLine("commands: list | tap N | type N text | press BUTTON | back | alert N | net wifi|mobile|none | pin on|off | quit");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0] == "list") { Show(); continue; }
            try
            {
                switch (words[0])
                {
                    case "quit": return 0;
                    case "tap": Host.Input(() => Pick(words).Tap?.Invoke()); break;
                    case "type": Host.Input(() => Pick(words).Type?.Invoke(words.Length > 2 ? words[2] : "")); break;
                    case "press": Host.PressDialog(line.Trim().Substring(6)); break;
                    case "back": Host.Back(); break;
                    case "alert": Host.Deliver(AlertNotification(words[1])); break;
                    case "net": Host.Network = Enum.Parse<HostNetwork>(words[1], true); break;
                    case "pin": Host.OsPin = words[1] == "on"; break;
                    default: Console.WriteLine("unknown command"); continue;
                }
            }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
            Settle();
        }
        return 0;
    }

    static string Option(string[] args, string name) => args.FirstOrDefault(a => a.StartsWith(name))?.Substring(name.Length);

    static Item Pick(string[] words) =>
        words.Length > 1 && int.TryParse(words[1], out var n) && n >= 1 && n <= items.Count ? items[n - 1] : throw new ArgumentException("no item " + string.Join(" ", words.Skip(1)));

    static void Settle()
    {
        try { Host.Idle(); } catch (TimeoutException) { }
        Show();
    }

    // The current page's visible things, numbered.
    static void Show() => Host.Run(() =>
    {
        items = new List<Item>();
        var page = Host.CurrentPage;
        Console.WriteLine("== " + (page == null ? "no page" : page.GetType().Name + " \"" + page.Title + "\""));
        foreach (var visible in Host.VisiblePages)
            foreach (var tool in visible.ToolbarItems)
                Add("toolbar " + tool.Text, () => ((IMenuItemController)tool).Activate());
        if (page != null)
        {
            foreach (var tabs in Host.VisiblePages.OfType<MultiPage<Page>>())
                foreach (var tab in tabs.Children.ToList())
                    Add("tab " + tab.Title + (tab == tabs.CurrentPage ? " (current)" : ""), () => tabs.CurrentPage = tab);
            foreach (var beside in Host.VisiblePages.Where(p => p is ContentPage && p != page))
                Walk(beside); // a side menu or a list beside its detail pane
            Walk(page);
        }
        for (int i = 0; i < items.Count; i++)
            Console.WriteLine($"  {i + 1,2}. {items[i].Text}");
        foreach (var dialog in Host.Dialogs)
            Console.WriteLine("  [dialog] " + dialog + "  (press BUTTON)");
    });

    static void Add(string text, Action tap = null, Action<string> type = null) => items.Add(new Item { Text = text, Tap = tap, Type = type });

    static void Walk(Element element)
    {
        if (element is VisualElement v && !v.IsVisible)
            return;
        var renderer = element is VisualElement ve ? Host.RendererOf(ve) : null;
        var control = renderer?.GetType().GetProperty("Control")?.GetValue(renderer) as AView;
        var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        switch (element)
        {
            case Label label: Add(label.Text ?? label.FormattedText?.ToString(), tap == null ? null : () => tap.SendTapped(label)); return;
            case Button button: Add("button " + button.Text + (control is TextView { CompoundDrawables: var images } && images[0] != null ? " (image)" : ""), () => ((IButtonController)button).SendClicked()); return;
            case Entry entry: Add($"entry \"{entry.Placeholder}\": {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}", null, t => { entry.Text = t; entry.SendCompleted(); }); return;
            case WebView web: Add("web " + (web.Source is UrlWebViewSource url ? url.Url : (web.Source as HtmlWebViewSource)?.Html)); return;
            case Editor editor: Add("editor: " + editor.Text, null, t => editor.Text = t); return;
            case SearchBar search: Add($"search \"{search.Placeholder}\": {search.Text}", null, t => { search.Text = t; ((ISearchBarController)search).OnSearchButtonPressed(); }); return;
            case DatePicker date: Add("date " + date.Date.ToString("yyyy-MM-dd"), null, t => date.Date = DateTime.Parse(t)); return;
            case Switch toggle: Add("switch " + (toggle.IsToggled ? "on" : "off"), () => toggle.IsToggled = !toggle.IsToggled); return;
            case Picker picker:
                Add($"picker \"{picker.Title}\": {picker.SelectedItem}", () => picker.SelectedIndex = (picker.SelectedIndex + 1) % Math.Max(1, picker.Items.Count),
                    t => picker.SelectedIndex = picker.Items.IndexOf(t));
                return;
            case TableView table:
                foreach (var cell in table.Root.SelectMany(section => section))
                    if (Host.CellViewOf(cell) is var row && row?.Visibility != Android.Views.ViewStates.Gone)
                        Add("cell " + (row != null ? ViewText(row) : CellText(cell)), () => ((ITableViewController)table).Model.RowSelected(cell));
                return;
            case ListView list:
                var cells = list.TemplatedItems.ToList();
                for (int i = 0; i < cells.Count; i++)
                {
                    int row = i;
                    Add("item " + CellText(cells[i]), () => list.NotifyRowTapped(row, cells[row]));
                }
                return;
        }
        if (control is ExpandableListView expando && expando.ExpandableListAdapter is IExpandableListAdapter adapter)
        {
            for (int g = 0; g < adapter.GroupCount; g++)
            {
                int group = g;
                Add("group " + ViewText(adapter.GetGroupView(g, expando.IsGroupExpanded(g), null, expando)), () => expando.PerformGroupClick(group));
                if (expando.IsGroupExpanded(g))
                    for (int c = 0; c < adapter.GetChildrenCount(g); c++)
                    {
                        int child = c;
                        Add("  row " + ViewText(adapter.GetChildView(g, c, false, null, expando)), () => expando.PerformChildClick(group, child));
                    }
            }
            return;
        }
        if (control is RadioGroup radios)
        {
            for (int i = 0; i < radios.ChildCount; i++)
                if (radios.GetChildAt(i) is RadioButton radio)
                    Add($"segment {radio.Text}{(radio.Checked ? " (checked)" : "")}", () => radio.PerformClick());
            return;
        }
        if (tap != null)
        {
            Add("tile " + string.Join(" / ", Texts(element)), () => tap.SendTapped((View)element));
            return;
        }
        foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            if (!(child is Page))
                Walk(child);
    }

    static IEnumerable<string> Texts(Element element) =>
        element is VisualElement v && !v.IsVisible ? new string[0]
        : element is Label l ? new[] { l.Text } : ((IElementController)element).LogicalChildren.SelectMany(Texts).Where(t => !string.IsNullOrEmpty(t));

    static string CellText(Cell cell) => cell switch
    {
        TextCell text => text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " - " + text.Detail),
        ViewCell view => string.Join(" / ", Texts(view.View)),
        _ => cell?.BindingContext?.ToString(),
    };

    static string ViewText(AView view) => view is TextView t ? t.Text
        : view is Android.Views.ViewGroup g ? string.Join(" ", Enumerable.Range(0, g.ChildCount).Select(i => ViewText(g.GetChildAt(i))).Where(s => !string.IsNullOrEmpty(s))) : null;
}
