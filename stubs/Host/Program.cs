// The phone host's console: starts the app on the headless platform, reads one command a line
// from standard input, and prints the screen after each.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Plugin.Geolocator;
using Runner.Dispatch.Lannevel.Host;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Mobile;

static class Program
{
    static HeadlessPlatform platform;

    static int Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        platform = new HeadlessPlatform { AlertShown = Console.WriteLine };
        try
        {
            platform.Start();
            Console.Write(Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                try
                {
                    if (!Execute(line))
                        break;
                }
                catch (ArgumentException ex)
                {
                    Console.WriteLine("?? " + ex.Message);
                    continue;
                }
                platform.RunUntilIdle();
                Console.Write(Screen());
            }
            platform.Sleep();
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine("*** The app crashed: " + ex);
            return 1;
        }
    }

    static bool Execute(string line)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string command = words[0];
        string name = words.Length > 1 ? words[1] : null;
        string rest = words.Length > 2 ? words[2] : "";
        int Number(string text) => int.TryParse(text, out int n) ? n : throw new ArgumentException("a number is wanted");
        switch (command)
        {
            case "show": break;
            case "type": platform.Type(name, line.Length > 6 + name.Length ? line.Substring(6 + name.Length) : ""); break;
            case "enter": platform.Enter(name); break;
            case "tap": platform.Tap(name); break;
            case "pick": platform.Pick(name, Number(rest)); break;
            case "toggle": platform.Toggle(name); break;
            case "select": platform.Select(name, Number(rest)); break;
            case "rowtap": platform.RowTap(name, Number(rest)); break;
            case "refresh": platform.Refresh(name); break;
            case "tab": platform.Tab(Number(name)); break;
            case "back":
                if (!platform.Back())
                {
                    Console.WriteLine("(back at the main page: the phone leaves the app)");
                    return false;
                }
                break;
            case "answer": platform.AnswerNext(name == "accept"); break;
            case "gps":
                if (name == "on" || name == "off")
                    CrossGeolocator.Current.IsGeolocationEnabled = name == "on";
                else
                    CrossGeolocator.Current.MoveTo(double.Parse(name, CultureInfo.InvariantCulture), double.Parse(rest, CultureInfo.InvariantCulture));
                break;
            case "scan": MobileBarcodeScanner.QueuedCodes.Enqueue(name); break;
            case "photo": MediaPicker.QueuedPhotos.Enqueue(line.Substring(6)); break;
            case "fcm": platform.App.UpdateTokenFCM(name); break;
            case "wait": platform.Wait(double.Parse(name, CultureInfo.InvariantCulture)); break;
            case "sleep": platform.Sleep(); break;
            case "resume": platform.App.SendResume(); break;
            default: throw new ArgumentException("unknown command " + command);
        }
        return true;
    }

    static string Screen()
    {
        var page = platform.TopPage;
        var names = platform.NamedControls().GroupBy(n => n.control).ToDictionary(g => g.Key, g => g.First().name);
        var screen = new StringBuilder();
        screen.AppendLine($"== {page.GetType().Name}: {page.Title}");
        Element root = page;
        if (page is TabbedPage tabs)
        {
            screen.AppendLine("   tabs: " + string.Join("  ", tabs.Children.Select((tab, i) => $"[{i}]{(tab == tabs.CurrentPage ? "*" : "")} {tab.Title}")));
            root = tabs.CurrentPage;
        }
        Walk(root, names, screen);
        return screen.ToString();
    }

    static void Walk(Element element, System.Collections.Generic.Dictionary<Element, string> names, StringBuilder screen)
    {
        names.TryGetValue(element, out string name);
        if (element is VisualElement visual && !visual.IsVisible)
        {
            if (name != null)
                screen.AppendLine($"   {element.GetType().Name} {name} (hidden)");
            return;
        }
        string text = Describe(element);
        if (text != null && (name != null || text != ""))
            screen.AppendLine($"   {element.GetType().Name}{(name != null ? " " + name : "")}: {text}");
        if (element is ListView list)
        {
            var rows = list.TemplatedItems;
            for (int i = 0; i < rows.Count; i++)
                screen.AppendLine($"      [{i}] {RowText(rows[i])}");
            return;
        }
        foreach (var child in ((IElementController)element).LogicalChildren)
            Walk(child, names, screen);
    }

    static string Describe(Element element) => element switch
    {
        Label label => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text ?? "",
        Entry entry => $"\"{entry.Text}\" ({entry.Placeholder}){(entry.IsReadOnly ? " read-only" : "")}",
        SearchBar search => $"\"{search.Text}\" ({search.Placeholder})",
        Button button => $"[{button.Text}]",
        Picker picker => $"({picker.Title}) " + string.Join(", ", picker.Items.Select((item, i) => $"{i}{(i == picker.SelectedIndex ? "*" : "")} {item}")),
        Switch toggle => toggle.IsToggled ? "on" : "off",
        ActivityIndicator spinner => spinner.IsRunning ? "running" : null,
        ListView list => $"{list.TemplatedItems.Count} rows{(list.IsRefreshing ? ", refreshing" : "")}",
        Image image => image.Source is FileImageSource file ? file.File : image.Source?.ToString(),
        _ => null,
    };

    static string RowText(Cell cell)
    {
        switch (cell)
        {
            case TextCell text: return $"{text.Text} | {text.Detail}";
            case ViewCell view:
                return string.Join(" | ", HeadlessPlatform.Descendants(view.View)
                    .Where(e => e is VisualElement v && v.IsVisible && (e is Label || e is Button))
                    .Select(e => e is Button b ? $"[{b.Text}]" : Describe(e))
                    .Where(s => !string.IsNullOrEmpty(s)));
            default: return cell.ToString();
        }
    }
}
