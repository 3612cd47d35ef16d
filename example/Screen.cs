// The phone's screen and touch, as text: what the example (and the tests) read off the running app
// and how they tap, type and go back, through Xamarin.Forms' own members.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;

namespace ValdaRen.Example
{
    using View = Xamarin.Forms.View;

    public static class Screen
    {
        /// <summary>The page the user sees: the top popup, else the top modal page, else the shown page.</summary>
        public static Page Top
        {
            get
            {
                var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
                if (popups.Count > 0)
                    return popups[popups.Count - 1];
                var root = Application.Current?.MainPage;
                if (root == null)
                    return null;
                var modal = root.Navigation.ModalStack;
                return Shown(modal.Count > 0 ? modal[modal.Count - 1] : root);
            }
        }

        static Page Shown(Page page)
        {
            switch (page)
            {
                case MasterDetailPage md: return md.IsPresented ? Shown(md.Master) : Shown(md.Detail);
                case FlyoutPage fp: return fp.IsPresented ? Shown(fp.Flyout) : Shown(fp.Detail);
                case NavigationPage nav: return nav.CurrentPage == null ? nav : Shown(nav.CurrentPage);
                case TabbedPage tabs: return tabs.CurrentPage == null ? tabs : Shown(tabs.CurrentPage);
                default: return page;
            }
        }

        /// <summary>The screen as text: title, then each visible control with the name it can be tapped by.</summary>
        public static string Render()
        {
            var page = Top;
            if (page == null)
                return "(no page)";
            var sb = new StringBuilder();
            sb.AppendLine("== " + (page.Title ?? page.GetType().Name) + " (" + page.GetType().Name + ")");
            if (Tabs() is TabbedPage tabs)
                sb.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(c => (c == tabs.CurrentPage ? "*" : "") + (c.Title ?? c.GetType().Name))));
            if (Hamburger() is MasterDetailPage menu)
                sb.AppendLine("[button menu]" + Id(menu.Master.IconImageSource));
            foreach (var item in ToolbarItems(page))
                sb.AppendLine("[toolbar " + (item.Text ?? "") + "]" + Id(item));
            var lists = new List<ListView>();
            foreach (var (element, depth) in Controls(page))
            {
                var line = Describe(element);
                if (line != null)
                    sb.AppendLine(new string(' ', Math.Min(depth, 12)) + line);
                if (element is ListView list)
                    lists.Add(list);
            }
            // the screen has no height: each row shown comes on screen, and its list raises ItemAppearing the first time
            foreach (var list in lists)
                foreach (var row in Rows(list))
                    if (appeared.Add(row.Cell))
                        list.SendCellAppearing(row.Cell);
            return sb.ToString();
        }

        static readonly HashSet<Cell> appeared = new HashSet<Cell>();

        /// <summary>The tabbed page whose tab bar shows: the main page, or the page on top of the side menu's detail.</summary>
        static TabbedPage Tabs()
        {
            var root = Application.Current?.MainPage;
            return root as TabbedPage ?? ((root as MasterDetailPage)?.Detail as NavigationPage)?.CurrentPage as TabbedPage;
        }

        static IEnumerable<ToolbarItem> ToolbarItems(Page page)
        {
            for (Element e = page; e != null; e = e.Parent)
                if (e is Page p)
                    foreach (var item in p.ToolbarItems)
                        yield return item;
        }

        static string Describe(Element e)
        {
            switch (e)
            {
                case Label l:
                    var text = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                    return string.IsNullOrWhiteSpace(text) ? (Tappable(l) ? "[tap]" + Id(l) : null) : (Tappable(l) ? "[tap " + text + "]" + Id(l) : text);
                case Button b: return "[button " + b.Text + "]" + Id(b);
                case ImageButton ib: return "[button]" + Id(ib);
                case Entry en: return "[entry \"" + en.Text + "\" " + en.Placeholder + "]" + Id(en);
                case Editor ed: return "[editor \"" + ed.Text + "\" " + ed.Placeholder + "]" + Id(ed);
                case SearchBar sb: return "[search \"" + sb.Text + "\" " + sb.Placeholder + "]" + Id(sb);
                case Switch sw: return "[switch " + (sw.IsToggled ? "on" : "off") + "]" + Id(sw);
                case CheckBox cb: return "[check " + (cb.IsChecked ? "x" : " ") + "]" + Id(cb);
                case ListView lv: return "[list]" + Id(lv);
                case Image i when TextOf(i) is string picture: return "[tap " + picture + "]" + Id(i);
                case View v when Tappable(v): return "[tap]" + Id(v);
                default: return null;
            }
        }

        static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Id(Element e)
        {
            var name = e.AutomationId ?? NameOf(e);
            return name == null ? "" : " #" + name;
        }

        /// <summary>The x:Name an element has in the XAML class that holds it (XamlG keeps it as a field).</summary>
        public static string NameOf(object element)
        {
            for (var e = element as Element; e != null; e = e.Parent)
            {
                if (e.GetType().Assembly == typeof(Page).Assembly)
                    continue;
                foreach (var f in e.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    if (typeof(BindableObject).IsAssignableFrom(f.FieldType) && ReferenceEquals(f.GetValue(e), element))
                        return f.Name;
            }
            return null;
        }

        /// <summary>Every visible control under a page, rows of lists made from their templates between the lists' header and footer.</summary>
        public static IEnumerable<(Element, int)> Controls(Element root, int depth = 0)
        {
            if (root is VisualElement ve && !ve.IsVisible)
                yield break;
            if (root != null && !(root is Page))
                yield return (root, depth);
            if (root is ListView list)
            {
                foreach (var c in Controls(((IListViewController)list).HeaderElement, depth + 1))
                    yield return c;
                foreach (var row in Rows(list))
                    foreach (var c in Controls(row.View, depth + 1))
                        yield return c;
                foreach (var c in Controls(((IListViewController)list).FooterElement, depth + 1))
                    yield return c;
                yield break;
            }
            if (root is Xamarin.Forms.CarouselView carousel)
            {
                // a carousel shows one page: the item at its position
                var pages = ItemViews(carousel);
                if (carousel.Position >= 0 && carousel.Position < pages.Count)
                    foreach (var c in Controls(pages[carousel.Position], depth + 1))
                        yield return c;
                yield break;
            }
            if (root is ItemsView items)
            {
                foreach (var row in ItemViews(items))
                    foreach (var c in Controls(row, depth + 1))
                        yield return c;
                yield break;
            }
            if (root == null)
                yield break;
            // a page's title view (the navigation bar's content) shows above its own controls
            if (root is Page page && NavigationPage.GetTitleView(page) is View titleView)
                foreach (var c in Controls(titleView, depth + 1))
                    yield return c;
            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
                foreach (var c in Controls(child, depth + 1))
                    yield return c;
        }

        public class Row
        {
            public int Group, Index;
            public object Item;
            public Cell Cell;
            public View View => (Cell as ViewCell)?.View ?? CellText(Cell);
        }

        static View CellText(Cell cell)
        {
            if (cell is TextCell tc)
                return new Label { Text = tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " / " + tc.Detail), BindingContext = tc.BindingContext };
            return null;
        }

        /// <summary>The rows of a ListView: each item's cell from the list's own templates, bound to the item.</summary>
        public static List<Row> Rows(ListView list)
        {
            var rows = new List<Row>();
            if (list.ItemsSource == null)
                return rows;
            if (list.IsGroupingEnabled)
            {
                int g = 0;
                foreach (var group in list.ItemsSource)
                {
                    if (list.GroupHeaderTemplate != null)
                        rows.Add(new Row { Group = g, Index = -1, Item = group, Cell = Make(list.GroupHeaderTemplate, group, list) });
                    int i = 0;
                    foreach (var item in (IEnumerable)group)
                        rows.Add(new Row { Group = g, Index = i++, Item = item, Cell = Make(list.ItemTemplate, item, list) });
                    g++;
                }
            }
            else
            {
                int i = 0;
                foreach (var item in list.ItemsSource)
                    rows.Add(new Row { Group = 0, Index = i++, Item = item, Cell = Make(list.ItemTemplate, item, list) });
            }
            return rows;
        }

        static readonly Dictionary<(ListView, object), Cell> cells = new Dictionary<(ListView, object), Cell>();

        static Cell Make(DataTemplate template, object item, ListView list)
        {
            if (cells.TryGetValue((list, item), out var made))
                return made;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, list);
            var cell = template?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
            cell.BindingContext = item;
            cell.Parent = list;
            cells[(list, item)] = cell;
            return cell;
        }

        static readonly Dictionary<(ItemsView, object), View> itemViews = new Dictionary<(ItemsView, object), View>();

        static List<View> ItemViews(ItemsView items)
        {
            var views = new List<View>();
            if (items.ItemsSource == null)
                return views;
            foreach (var item in items.ItemsSource)
            {
                if (!itemViews.TryGetValue((items, item), out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, items) : items.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    view.Parent = items;
                    itemViews[(items, item)] = view;
                }
                views.Add(view);
            }
            return views;
        }

        /// <summary>Finds a toolbar item or a visible control by AutomationId, x:Name or text: the nth (from 1) in the screen's order of the first of these that fits.</summary>
        public static object Find(string what, int nth = 1)
        {
            var page = Top;
            if (page == null)
                return null;
            var items = ToolbarItems(page).Where(t => t.AutomationId == what || t.Text == what || NameOf(t) == what).ToList();
            if (items.Count > 0)
                return items.ElementAtOrDefault(nth - 1);
            var all = Controls(page).Select(c => c.Item1).ToList();
            foreach (var fits in new Func<Element, bool>[] { e => e.AutomationId == what, e => NameOf(e) == what, e => TextOf(e) == what, e => TextOf(e)?.Contains(what) == true })
            {
                var found = all.Where(fits).ToList();
                if (found.Count > 0)
                    return found.ElementAtOrDefault(nth - 1);
            }
            return null;
        }

        /// <summary>A label's or button's text; a tapped image's picture by its file name.</summary>
        static string TextOf(Element e) => e switch
        {
            Label l => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text,
            Button b => b.Text,
            Image i when Tappable(i) => i.Source switch
            {
                FileImageSource file => Path.GetFileName(file.File),
                // an embedded resource, resource://Namespace.Folder.name.svg
                UriImageSource uri when uri.Uri.Scheme == "resource" => string.Join(".", uri.Uri.OriginalString.Split('.').TakeLast(2)),
                UriImageSource uri => Path.GetFileName(uri.Uri.AbsolutePath),
                _ => null,
            },
            _ => null,
        };

        /// <summary>The side menu's page when its button (the hamburger) shows: on the first page of the detail, the menu closed and enabled.</summary>
        static MasterDetailPage Hamburger()
        {
            var root = Application.Current?.MainPage as MasterDetailPage;
            return root != null && !root.IsPresented && root.IsGestureEnabled && root.Navigation.ModalStack.Count == 0
                && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0
                && root.Detail is NavigationPage nav && nav.Navigation.NavigationStack.Count == 1 ? root : null;
        }

        /// <summary>Taps a control as a finger would: a button's click, a tap gesture, a list row, a toolbar item, the menu button, a tab, an entry (it takes the focus).</summary>
        public static bool Tap(string what, int nth = 1)
        {
            if (Hamburger() is MasterDetailPage menu && (what == "menu" || what == menu.Master.IconImageSource?.AutomationId))
            {
                menu.IsPresented = true;
                return true;
            }
            if (Tabs() is TabbedPage tabs && Top == Shown(tabs) && tabs.Children.FirstOrDefault(c => c.Title == what || c.AutomationId == what) is Page tab)
            {
                tabs.CurrentPage = tab;
                return true;
            }
            var target = Find(what, nth);
            switch (target)
            {
                case null: return false;
                case ToolbarItem t: ((IMenuItemController)t).Activate(); return true;
                case Button b: b.SendClicked(); return true;
                case ImageButton ib: ib.SendClicked(); return true;
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; return true;
                case Switch sw: sw.IsToggled = !sw.IsToggled; return true;
                case InputView input: input.Focus(); return true;
            }
            // the nearest element up the tree that answers a tap: a gesture, else the list row that holds it
            for (var e = target as Element; e != null; e = e.Parent)
            {
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    if (tap.Command != null)
                        tap.Command.Execute(tap.CommandParameter);
                    else
                        tap.SendTapped(v);
                    return true;
                }
                if (TapAsRow(e))
                    return true;
            }
            return false;
        }

        /// <summary>Taps the list row or collection item that the element is the view of; false when it is neither.</summary>
        static bool TapAsRow(Element e)
        {
            if (e.Parent is ListView list)
            {
                var row = Rows(list).FirstOrDefault(r => r.Cell == e);
                if (row != null && row.Index >= 0)
                {
                    list.NotifyRowTapped(row.Group, row.Index, row.Cell);
                    return true;
                }
            }
            if (e.Parent is CollectionView cv && cv.SelectionMode != SelectionMode.None)
            {
                cv.SelectedItem = e.BindingContext;
                return true;
            }
            return false;
        }

        /// <summary>Taps a list row (or a collection's item) in its free space: the first that shows the text, whole, else in part.</summary>
        public static bool TapRow(string what)
        {
            var page = Top;
            if (page == null)
                return false;
            foreach (var whole in new[] { true, false })
                foreach (var (element, _) in Controls(page))
                    if (TextOf(element) is string text && (whole ? text == what : text.Contains(what)))
                        for (var e = element; e != null; e = e.Parent)
                            if (TapAsRow(e))
                                return true;
            return false;
        }

        /// <summary>Types text into an entry, editor or search bar, then presses the keyboard's return key.</summary>
        public static bool Type(string what, string text, int nth = 1)
        {
            switch (Find(what, nth))
            {
                case Entry en: en.Text = text; en.SendCompleted(); return true;
                case SearchBar sb: sb.Text = text; sb.OnSearchButtonPressed(); return true;
                case Editor ed: ed.Text = text; ed.SendCompleted(); return true;
                default: return false;
            }
        }

        /// <summary>Pulls a list down, as a finger does where pull to refresh is on: the list begins its refresh.</summary>
        public static bool Pull(string what)
        {
            if (!(Find(what) is ListView list) || !list.IsPullToRefreshEnabled)
                return false;
            list.BeginRefresh();
            return true;
        }
    }
}
