// Plays EA's part: builds a small model in the EA stand-in, creates the proxy as EA would, and
// calls its events in EA's order, printing each answer. The output-tab lines that reach the
// stand-in show on this console.
using System;
using System.Diagnostics;
using System.Threading;
using LemonTree.Connect.Common.Proxy;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            var repository = new EA.Repository();
            var model = (EA.Package)repository.Models.AddNew("Model", "");
            var package = (EA.Package)model.Packages.AddNew("Shop", "");
            var order = (EA.Element)package.Elements.AddNew("Order", "Class");
            package.Elements.AddNew("Customer", "Class");
            order.Attributes.AddNew("total", "decimal");
            order.TaggedValues.AddNew("Persistent", "true");
            package.Diagrams.AddNew("Shop Overview", "Logical");

            var proxy = new AddinProxy();
            Console.WriteLine($"EA_Connect: {proxy.EA_Connect(repository)}");

            var watch = Stopwatch.StartNew();
            object menu;
            // Polls until the menu answer is no longer a string ending in "loading...", or until
            // 60 seconds have passed. Each loading answer is printed, then the loop waits half a
            // second. An answer that is not a string also ends the loop at once.
            while ((menu = proxy.EA_GetMenuItems(repository, "MainMenu", "")) is string text && text.EndsWith("loading...") && watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                Console.WriteLine($"EA_GetMenuItems: {menu}");
                Thread.Sleep(500);
            }

            proxy.EA_OnPostInitialized(repository);
            Console.WriteLine("EA_OnInitializeTechnologies: " + proxy.EA_OnInitializeTechnologies(repository));

            menu = proxy.EA_GetMenuItems(repository, "MainMenu", "");
            Console.WriteLine($"EA_GetMenuItems (top): {menu}");
            // Asks for the submenu by passing the top entry's name as the parent menu. An answer
            // that is not a string array becomes an empty array.
            var items = proxy.EA_GetMenuItems(repository, "MainMenu", (string)menu) as string[] ?? new string[0];
            Console.WriteLine($"EA_GetMenuItems (sub): {string.Join(", ", items)}");

            // The state is printed once before and once after a package is selected in the project
            // view. The output thus shows whether enabling the item depends on that selection.
            PrintMenuState(proxy, repository, (string)menu, items[0]);
            repository.ShowInProjectView(package);
            Console.WriteLine($"Selected package '{package.Name}'");
            PrintMenuState(proxy, repository, (string)menu, items[0]);

            Console.WriteLine($"EA_MenuClick: {items[0]}");
            proxy.EA_MenuClick(repository, "MainMenu", (string)menu, items[0]);

            proxy.EA_OnContextItemChanged(repository, order.ElementGUID, EA.ObjectType.otElement);
            Console.WriteLine($"EA_OnContextItemChanged: {order.Name}");

            proxy.EA_Disconnect();
            Console.WriteLine("EA_Disconnect");
        }

        private static void PrintMenuState(AddinProxy proxy, EA.Repository repository, string menu, string item)
        {
            // These starting values go in by ref, and the printed value is whatever the proxy
            // leaves in enabled.
            bool enabled = true, isChecked = false;
            proxy.EA_GetMenuState(repository, "MainMenu", menu, item, ref enabled, ref isChecked);
            Console.WriteLine($"EA_GetMenuState '{item}': enabled={enabled}");
        }
    }
}
