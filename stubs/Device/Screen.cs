// Stands in for the phone and the Xamarin.Forms platform renderers: pages are made platform-enabled,
// get Appearing/Disappearing as a renderer sends them, and the current page is "drawn" as text lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    /// <summary>
    /// Keeps Appearing and Disappearing in step with pushes, pops and tab changes. For each
    /// TabbedPage it remembers which child was last shown, so that child gets Disappearing when the
    /// tab moves. Controls are found by x:Name, read from NameScope's private _names field by
    /// reflection, then by StyleId, then, for buttons, by their text. Rows are addressed as
    /// LIST#ROW.
    /// </summary>
    static class Screen
    {
        static readonly FieldInfo ScopeNames = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly HashSet<TabbedPage> HookedTabs = new HashSet<TabbedPage>();
        static readonly Dictionary<TabbedPage, Page> ShownTab = new Dictionary<TabbedPage, Page>();

        public static NavigationPage Root => Application.Current.MainPage as NavigationPage;

        /// <summary>The page on top, as the phone shows it.</summary>
        public static Page Current => Root?.CurrentPage ?? Application.Current.MainPage;

        /// <summary>Hooks what a renderer would react to; called once when the app is up.</summary>
        public static void Attach(Application app)
        {
            app.DescendantAdded += (_, e) => { if (e.Element is Page page) Enable(page); };
            Enable(app.MainPage);
            var nav = Root;
            if (nav == null) return;
            nav.Pushed += (_, e) =>
            {
                Enable(e.Page);
                var stack = nav.Navigation.NavigationStack;
                if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                e.Page.SendAppearing();
            };
            nav.Popped += (_, e) => { e.Page.SendDisappearing(); nav.CurrentPage?.SendAppearing(); };
            nav.PoppedToRoot += (_, e) =>
            {
                if (e is PoppedToRootEventArgs popped)
                    foreach (var page in popped.PoppedPages) page.SendDisappearing();
                nav.CurrentPage?.SendAppearing();
            };
        }

        /// <summary>Marks the page and every page under it platform-enabled; hooks tab changes.</summary>
        public static void Enable(Page page)
        {
            if (page == null) return;
            if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true; // public (hidden from IntelliSense) in XF 5
            if (page is TabbedPage tabs && HookedTabs.Add(tabs))
            {
                ShownTab[tabs] = tabs.CurrentPage;
                tabs.CurrentPageChanged += (_, _) =>
                {
                    ShownTab.TryGetValue(tabs, out var old);
                    ShownTab[tabs] = tabs.CurrentPage;
                    old?.SendDisappearing();
                    if (Current == tabs) tabs.CurrentPage?.SendAppearing();
                };
            }
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>()) Enable(child);
        }

        /// <summary>The screen as text, ended by the marker line.</summary>
        public static string Draw()
        {
            Enable(Application.Current.MainPage);
            var sb = new StringBuilder();
            var page = Current;
            var nav = Root;
            string depth = nav != null ? $" (stack {nav.Navigation.NavigationStack.Count})" : "";
            sb.Append($"--- {page.GetType().Name} \"{page.Title}\"{depth}\n");
            if (page is TabbedPage tabs)
            {
                sb.Append("tabs:");
                foreach (var child in tabs.Children)
                    sb.Append(child == tabs.CurrentPage ? $" [{child.Title}]" : $" {child.Title}");
                sb.Append('\n');
                page = tabs.CurrentPage;
                sb.Append($"--- {page?.GetType().Name} \"{page?.Title}\"\n");
            }
            foreach (var (line, _) in Controls(page, "")) sb.Append(line).Append('\n');
            sb.Append("=== end\n");
            return sb.ToString();
        }

        /// <summary>The visible controls of the content page shown, with their screen lines.</summary>
        public static List<(string Line, Element Control)> Controls(Page page, string indent)
        {
            var list = new List<(string, Element)>();
            if (page is TabbedPage tabs) page = tabs.CurrentPage;
            if (page != null) Walk(page, Names(page), indent, list);
            return list;
        }

        static void Walk(Element el, Dictionary<Element, string> names, string indent, List<(string, Element)> list)
        {
            if (el is VisualElement ve && !ve.IsVisible) return;
            string line = Describe(el, Name(el, names));
            if (line != null) list.Add((indent + line, el));
            // Every templated row is listed, and every row can be tapped or given a menu command.
            // A phone's ListView shows only the rows that fit on the screen, and the user must
            // scroll to reach the rest.
            if (el is ListView lv)
            {
                var rows = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                for (int i = 0; i < rows.Count; i++)
                {
                    Cell cell = rows[i];
                    var rowNames = Names(cell);
                    int before = list.Count;
                    if (cell is ViewCell vc && vc.View != null) Walk(vc.View, rowNames, $"{indent}  #{i} ", list);
                    if (list.Count == before) list.Add(($"{indent}  #{i} (row)", cell));
                }
                return;
            }
            foreach (var child in ((IElementController)el).LogicalChildren) Walk(child, names, indent, list);
        }

        static string Describe(Element el, string name)
        {
            string n = name == null ? "" : " " + name;
            switch (el)
            {
                case Label l: return $"Label{n}: {Out.OneLine(l.FormattedText?.ToString() ?? l.Text)}";
                case Entry e: return $"Entry{n}: {Out.OneLine(e.Text)}" + (e.IsReadOnly ? "  (read-only)" : "");
                case Switch s: return $"Switch{n}: {(s.IsToggled ? "on" : "off")}";
                case Picker p:
                    string item = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "(none)";
                    return $"Picker{n}: {item} (#{p.SelectedIndex} of {p.Items.Count}: {string.Join(", ", p.Items)})";
                case ProgressBar pb: return $"ProgressBar{n}: {pb.Progress:0.00}";
                case Button b: return $"Button{n} ({(b.IsEnabled ? "enabled" : "disabled")}): {Out.OneLine(b.Text)}";
                case ListView lv: return $"ListView{n}: {((ITemplatedItemsView<Cell>)lv).TemplatedItems.Count} rows";
                case View v when name != null && !(v is Layout): return $"{v.GetType().Name}{n}";
                default: return null;
            }
        }

        /// <summary>x:Name of each element in the page's (or row template's) name scope.</summary>
        static Dictionary<Element, string> Names(Element root)
        {
            var names = new Dictionary<Element, string>();
            if (NameScope.GetNameScope(root) is NameScope scope && ScopeNames?.GetValue(scope) is Dictionary<string, object> map)
                foreach (var (key, value) in map)
                    if (value is Element e) names.TryAdd(e, key);
            return names;
        }

        static string Name(Element el, Dictionary<Element, string> names) =>
            names.TryGetValue(el, out var n) ? n : string.IsNullOrEmpty(el.StyleId) ? null : el.StyleId;

        /// <summary>A control of the current screen by x:Name (or, for buttons, by text).</summary>
        public static Element Find(string name)
        {
            var page = Current;
            var names = Names(page is TabbedPage t ? t.CurrentPage : page);
            var controls = Controls(page, "");
            var found = controls.Select(c => c.Control).FirstOrDefault(c => Name(c, names) == name);
            return found ?? controls.Select(c => c.Control).OfType<Button>().FirstOrDefault(b => b.Text == name);
        }

        /// <summary>A row's cell of a ListView on the current screen, from "LIST#ROW".</summary>
        public static Cell Row(string spec)
        {
            var parts = spec.Split('#');
            if (parts.Length != 2 || !int.TryParse(parts[1], out int row)) throw new ArgumentException($"not LIST#ROW: {spec}");
            if (Find(parts[0]) is not ListView lv) throw new ArgumentException($"no ListView {parts[0]} on the screen");
            var rows = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (row < 0 || row >= rows.Count) throw new ArgumentException($"{parts[0]} has no row {row} ({rows.Count} rows)");
            return rows[row];
        }
    }
}
