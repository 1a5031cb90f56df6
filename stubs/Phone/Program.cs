// Stand-in for the phone's screen: prints what the user would see (labels, entries, buttons,
// pickers, images and views that take a tap), numbered, and reads a line:
// N taps item N, "N text" types into entry N or picks item text of picker N, "tab T" shows
// tab T, an empty line redraws, q quits.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Phone
{
    static class Program
    {
        static void Main()
        {
            var app = Platform.Start();
            while (true)
            {
                Page page = Platform.Shown(app);
                var items = new List<Element>(page.ToolbarItems);
                Console.WriteLine($"== {page.Title} ==");
                if (page is TabbedPage tabs)
                    Console.WriteLine($"tabs: {string.Join(" | ", tabs.Children.Select(c => c.Title))} (showing {tabs.CurrentPage.Title})");
                for (int i = 0; i < items.Count; i++)
                    Console.WriteLine($"{i + 1}. {Describe(items[i])}");
                List(page is TabbedPage tabbed ? tabbed.CurrentPage : page, items);
                Console.Write("> ");

                string line = Console.ReadLine();
                if (line == null || line == "q")
                    return;
                if (line.StartsWith("tab ") && page is TabbedPage shown)
                    shown.CurrentPage = shown.Children.FirstOrDefault(c => c.Title == line.Substring(4)) ?? shown.CurrentPage;
                string[] parts = line.Split(' ', 2);
                if (int.TryParse(parts[0], out int n) && n >= 1 && n <= items.Count && !(items[n - 1] is VisualElement { IsEnabled: false }))
                    Platform.Use(items[n - 1], parts.Length > 1 ? parts[1] : null);
            }
        }

        static void List(Element element, List<Element> items)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            if (element is Label || element is Entry || element is Button || element is Picker || element is Image
                || element is Xamarin.Forms.View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                items.Add(element);
                Console.WriteLine($"{items.Count}. {Describe(element)}{(element is VisualElement { IsEnabled: false } ? " (disabled)" : "")}");
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
                List(child, items);
        }

        static string Describe(Element element) => element switch
        {
            Label label => label.Text + (label.TextColor.IsDefault ? "" : $" ({label.TextColor.ToHex()})"),
            Entry entry => $"[{(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text)}]",
            Button button => $"<{button.Text}>",
            Picker picker => $"{{{picker.SelectedItem ?? picker.Title}}} {string.Join(", ", picker.Items)}",
            ToolbarItem item => $"toolbar: {item.Text ?? (item.IconImageSource as FileImageSource)?.File}",
            Image image => $"{(image.GestureRecognizers.Count > 0 ? "tap " : "")}image: {(image.Source as FileImageSource)?.File}",
            _ => $"tap {element.GetType().Name}",
        };
    }
}
