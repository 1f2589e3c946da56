// The phone's screen, as text: the page on top with its title, toolbar items, labels, buttons,
// entries, cells and list rows, and for a web view its address and its text with the links,
// buttons and fields in it. Everything the owner can tap or type into gets a number.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    public class Screen
    {
        private static readonly string[] Blocks = { "P", "DIV", "H1", "H2", "H3", "H4", "LI", "TR", "BR", "SECTION", "UL", "OL", "TABLE" };

        private readonly List<(Action Tap, Action<string> Type)> Items = new List<(Action, Action<string>)>();
        private StringBuilder Text;

        /// <summary>
        /// The web view on screen, if any, which "scroll" scrolls.
        /// </summary>
        public WebViewRenderer WebView { get; private set; }

        public string Render()
        {
            Items.Clear();
            WebView = null;
            Text = new StringBuilder();
            RenderPage(HeadlessPlatform.TopPage());
            foreach (var alert in HeadlessPlatform.PendingAlerts)
                Line(Describe(alert));
            return Text.ToString();
        }

        public static string Describe(AlertRequest alert)
        {
            string buttons = alert.Buttons.Count > 0
                ? string.Join(" | ", alert.Buttons) + " | cancel: " + alert.Cancel
                : (alert.IsPrompt ? "type the answer" : (alert.Accept == null ? $"[{alert.Cancel}]" : $"[{alert.Accept}] [{alert.Cancel}]"));
            return $"*** {alert.Title}: {alert.Message} {buttons}";
        }

        public bool Tap(int number)
        {
            if (number < 1 || number > Items.Count || Items[number - 1].Tap == null)
                return false;
            Items[number - 1].Tap();
            return true;
        }

        public bool Type(int number, string text)
        {
            if (number < 1 || number > Items.Count || Items[number - 1].Type == null)
                return false;
            Items[number - 1].Type(text);
            return true;
        }

        private void RenderPage(Page page)
        {
            switch (page)
            {
                case null:
                    Line("(nothing on screen)");
                    return;
                case MasterDetailPage root:
                    if (root.IsPresented)
                    {
                        Line("(side menu)");
                        RenderPage(root.Master);
                    }
                    else
                    {
                        RenderPage(root.Detail);
                    }
                    return;
                case NavigationPage navigation:
                    RenderPage(navigation.CurrentPage);
                    return;
            }

            Line($"== {page.Title} ==");
            foreach (var item in page.ToolbarItems.OrderBy(t => t.Priority))
            {
                string name = string.IsNullOrEmpty(item.Text) ? (item.IconImageSource as FileImageSource)?.File : item.Text;
                Add($"(toolbar) {name}", () => ((IMenuItemController)item).Activate());
            }
            if (page is ContentPage content)
                RenderView(content.Content, "");
        }

        private void RenderView(View view, string indent)
        {
            if (view == null || !view.IsVisible)
                return;
            switch (view)
            {
                case WebView web:
                    RenderWeb(web);
                    break;
                case Label label:
                    if (!string.IsNullOrWhiteSpace(label.Text))
                        Line(indent + label.Text);
                    break;
                case Button button:
                    Add(indent + $"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)"), () => ((IButtonController)button).SendClicked());
                    break;
                case SearchBar search:
                    Add(indent + $"<{(string.IsNullOrEmpty(search.Text) ? search.Placeholder : search.Text)}>", null, text => search.Text = text);
                    break;
                case Entry entry:
                    Add(indent + $"<{(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text)}>", null, text => entry.Text = text);
                    break;
                case ActivityIndicator spinner:
                    if (spinner.IsRunning)
                        Line(indent + "(loading...)");
                    break;
                case ProgressBar bar:
                    Line(indent + $"progress {bar.Progress * 100:f0}%");
                    break;
                case ListView list:
                    RenderList(list, indent);
                    break;
                case TableView table:
                    RenderTable(table, indent);
                    break;
                case Layout<View> layout:
                    foreach (var child in layout.Children)
                        RenderView(child, indent);
                    break;
                case Xamarin.Forms.ContentView content:
                    if (content is Refractored.XamForms.PullToRefresh.PullToRefreshLayout pull && pull.IsPullToRefreshEnabled)
                        Add(indent + "(pull down to refresh)", pull.Pull);
                    RenderView(content.Content, indent);
                    break;
                case ScrollView scroll:
                    RenderView(scroll.Content, indent);
                    break;
            }
        }

        private void RenderTable(TableView table, string indent)
        {
            var model = ((ITableViewController)table).Model;
            foreach (var section in table.Root)
            {
                if (!string.IsNullOrEmpty(section.Title))
                    Line(indent + $"-- {section.Title} --");
                foreach (var cell in section)
                    RenderCell(cell, indent, () => model.RowSelected(cell));
            }
        }

        private void RenderList(ListView list, string indent)
        {
            if (list.IsPullToRefreshEnabled)
                Add(indent + "(pull down to refresh)", list.SendRefreshing);
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < rows.Count; i++)
            {
                int row = i;
                var cell = rows[i];
                RenderCell(cell, indent + "  ", () => list.NotifyRowTapped(row, cell));
                foreach (var action in cell.ContextActions)
                    Add(indent + $"    (swipe) {action.Text}", () => ((IMenuItemController)action).Activate());
            }
            if (rows.Count == 0)
                Line(indent + "(empty list)");
        }

        private void RenderCell(Cell cell, string indent, Action tap)
        {
            switch (cell)
            {
                case SwitchCell toggle:
                    Add(indent + $"{toggle.Text}: {(toggle.On ? "on" : "off")}", () => toggle.On = !toggle.On);
                    break;
                case TextCell text:
                    Add(indent + text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " - " + text.Detail), tap);
                    break;
                case ViewCell viewCell:
                    string summary = string.Join(" | ", Words(viewCell.View));
                    if (cell.IsEnabled)
                        Add(indent + summary, tap);
                    else if (summary.Length > 0)
                        Line(indent + summary);
                    break;
            }
        }

        /// <summary>
        /// The texts a cell's view shows, in order.
        /// </summary>
        private static IEnumerable<string> Words(View view)
        {
            if (view == null || !view.IsVisible)
                yield break;
            switch (view)
            {
                case Label label when !string.IsNullOrWhiteSpace(label.Text):
                    yield return label.Text.Replace("\n", " ");
                    break;
                case ProgressBar bar:
                    yield return $"{bar.Progress * 100:f0}%";
                    break;
                case Layout<View> layout:
                    foreach (var child in layout.Children)
                        foreach (var word in Words(child))
                            yield return word;
                    break;
                case Xamarin.Forms.ContentView content:
                    foreach (var word in Words(content.Content))
                        yield return word;
                    break;
            }
        }

        private void RenderWeb(WebView view)
        {
            var renderer = WebViewRenderer.For(view);
            WebView = renderer;
            if (view.Source is UrlWebViewSource)
                Line("address: " + renderer?.Url);
            if (renderer?.Document?.Body == null)
            {
                Line("(loading page)");
                return;
            }
            var line = new StringBuilder();
            RenderNode(renderer, renderer.Document.Body, line);
            Flush(line);
        }

        private void RenderNode(WebViewRenderer renderer, INode node, StringBuilder line)
        {
            if (node is IText text)
            {
                line.Append(text.Data.Replace("\n", " "));
                return;
            }
            if (!(node is IElement element) || element.TagName == "SCRIPT" || element.TagName == "STYLE")
                return;

            if (element is IHtmlInputElement || element is IHtmlTextAreaElement)
            {
                Flush(line);
                string shown = (element as IHtmlInputElement)?.Value ?? (element as IHtmlTextAreaElement)?.Value;
                if (string.IsNullOrEmpty(shown))
                    shown = element.GetAttribute("placeholder");
                else if (element.GetAttribute("type") == "password")
                    shown = new string('*', shown.Length);
                Add($"<{shown}>", null, value => renderer.Type(element, value));
                return;
            }
            if (element.HasAttribute("onclick") || element is IHtmlButtonElement || (element is IHtmlAnchorElement && element.HasAttribute("href")))
            {
                Flush(line);
                Add($"[{string.Join(" ", element.TextContent.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))}]", () => renderer.Click(element));
                return;
            }
            bool block = Blocks.Contains(element.TagName);
            if (block)
                Flush(line);
            foreach (var child in element.ChildNodes)
                RenderNode(renderer, child, line);
            if (block)
                Flush(line);
        }

        private void Flush(StringBuilder line)
        {
            string text = string.Join(" ", line.ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            if (text.Length > 0)
                Line(text);
            line.Clear();
        }

        private void Add(string label, Action tap, Action<string> type = null)
        {
            Items.Add((tap, type));
            Line($"{Items.Count,3}. {label}");
        }

        private void Line(string text)
        {
            Text.AppendLine(text);
        }
    }
}
