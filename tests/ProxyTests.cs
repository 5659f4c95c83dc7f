/*
 * Drives EAProxyBase the way EA calls it, with a MessageResponder playing the add-in: every
 * request it gets is queued and it answers only a few targets, so tests can check both the answers
 * EA receives and the arguments the add-in saw. Connected proxies are built on an event sender
 * aimed at that responder, while the start tests run StartAddinAsync against a missing file, a
 * process that prints nothing useful, and one that prints the responder's address.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Pipe;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;
using MelteBex.Components.EAAddinFramework.v202601.Proxy;
using MelteBex.Components.Messaging.v202601;
using MelteBex.Components.Messaging.v202601.Contracts;
using MelteBex.Components.Messaging.v202601.Contracts.Pipe;
using Xunit;

namespace Tests
{
    /// <summary>EAProxyBase as EA drives it, against a MessageResponder that plays the add-in.</summary>
    public class ProxyTests : IDisposable
    {
        /// <summary>
        /// Opens the protected start to tests, with a 5 s limit and an optional starter that
        /// replaces how the process is launched.
        /// </summary>
        private class TestProxy : EAProxyBase
        {
            public TestProxy(EAEventSender sender) : base(sender)
            {
            }

            /// <summary>
            /// The name Test shows up in the caption Test via COM checked after a failed start.
            /// </summary>
            public TestProxy(string addinPath) : base(addinPath, "Test")
            {
            }

            public Task Start(Func<Process, bool> starter = null) => StartAddinAsync(starter, TimeSpan.FromSeconds(5));
        }

        private readonly EA.Repository _repo = new EA.Repository();
        private readonly MessageResponder _addin = new MessageResponder("TestAddin");
        /// <summary>
        /// Thread-safe queue, so the test can read what the responder's handler adds.
        /// </summary>
        private readonly ConcurrentQueue<Message> _received = new ConcurrentQueue<Message>();

        public ProxyTests()
        {
            _addin.HandleRequest += (s, e) =>
            {
                _received.Enqueue(e.Request);
                // Every request is read as MenuStateInfo to pick the menu cases; targets not
                // matched below leave Response unset.
                var info = e.Request.ValueAs<MenuStateInfo>();
                switch (e.Request.Target)
                {
                    case "EA_GetMenuItems" when info.MenuName == "":
                        e.Response = e.Request.RespondWith(new MenuItems { Type = MenuItemType.String, Items = { "-&Addin" } });
                        break;
                    case "EA_GetMenuItems" when info.MenuName == "-&Addin":
                        e.Response = e.Request.RespondWith(new MenuItems { Type = MenuItemType.StringArray, Items = { "One", "Two" } });
                        break;
                    case "EA_GetMenuState" when info.ItemName == "One":
                        // Enabled comes back negated and Checked set, so the answer differs from
                        // what was sent in.
                        e.Response = e.Request.RespondWith(new MenuState { IsEnabled = !info.IsEnabled, IsChecked = true });
                        break;
                    case "EA_Connect":
                        e.Response = e.Request.RespondWith("connected");
                        break;
                    case "EA_GetRibbonCategory":
                        e.Response = e.Request.RespondWith("Ribbon");
                        break;
                    case "EA_OnContextItemDoubleClicked":
                        e.Response = e.Request.RespondWith(true);
                        break;
                }
            };
        }

        public void Dispose() => _addin.Dispose();

        private TestProxy ConnectedProxy() => new TestProxy(AddinStarter.StartEventSender(_addin.Address, -1, TimeSpan.FromSeconds(5)));

        /// <summary>
        /// The last request seen for a target, read as T; Enumerable.Last throws when the target
        /// never arrived.
        /// </summary>
        private T Last<T>(string target) => _received.Last(m => m.Target == target).ValueAs<T>();

        [Fact]
        public void MenusComeFromTheAddin()
        {
            var proxy = ConnectedProxy();
            Assert.Equal("-&Addin", proxy.EA_GetMenuItems(_repo, "MainMenu", ""));
            Assert.Equal(new[] { "One", "Two" }, proxy.EA_GetMenuItems(_repo, "MainMenu", "-&Addin"));
            // A menu the add-in does not answer comes back null.
            Assert.Null(proxy.EA_GetMenuItems(_repo, "TreeView", "Other"));

            bool enabled = true, isChecked = false;
            proxy.EA_GetMenuState(_repo, "MainMenu", "-&Addin", "One", ref enabled, ref isChecked);
            // One is answered: enabled true goes in and false comes back, and checked becomes
            // true.
            Assert.Equal((false, true), (enabled, isChecked));

            enabled = true;
            isChecked = false;
            proxy.EA_GetMenuState(_repo, "MainMenu", "-&Addin", "Two", ref enabled, ref isChecked);
            // Two gets no answer, so both ref values keep what was passed in.
            Assert.Equal((true, false), (enabled, isChecked));
        }

        [Fact]
        public void EventsReachTheAddinWithTheirArguments()
        {
            var proxy = ConnectedProxy();
            Assert.Equal("connected", proxy.EA_Connect(_repo));
            Assert.Equal("Ribbon", proxy.EA_GetRibbonCategory(_repo));
            Assert.True(proxy.EA_OnContextItemDoubleClicked(_repo, "{G}", EA.ObjectType.otElement));

            // Events without a result are checked by what the responder received.
            proxy.EA_OnContextItemChanged(_repo, "{C}", EA.ObjectType.otPackage);
            var item = Last<ContextItem>("EA_OnContextItemChanged");
            Assert.Equal(("{C}", EA.ObjectType.otPackage), (item.Identifier.Guid, item.ObjectType));

            proxy.EA_OnOutputItemClicked(_repo, "Tab", "line", 3);
            var output = Last<OutputItem>("EA_OnOutputItemClicked");
            Assert.Equal(("Tab", "line", 3), (output.TabName, output.LineText, output.Id));

            proxy.EA_OnPostOpenDiagram(_repo, 7);
            Assert.Equal(7, Last<ID>("EA_OnPostOpenDiagram").Id);

            proxy.EA_MenuClick(_repo, "MainMenu", "-&Addin", "One");
            Assert.Equal("One", Last<MenuInfo>("EA_MenuClick").ItemName);
        }

        [Fact]
        public async Task StartErrorsShowInTheProxyTab()
        {
            // No file exists at this path, so the start fails.
            var proxy = new TestProxy(@"C:\missing\addin.exe");
            await proxy.Start();

            // After a failed start the proxy answers the caption Test via COM as the top menu.
            Assert.Equal("Test via COM", proxy.EA_GetMenuItems(_repo, "MainMenu", ""));
            // Start errors are written to the Proxy tab when EA reports it is initialized: the tab
            // is shown, a Proxy Connection line comes first, the missing path appears before the
            // Errors line, and the exception type follows it.
            var lines = TestModel.Output(() => proxy.EA_OnPostInitialized(_repo)).ToList();
            Assert.Equal("Proxy: (tab shown)", lines[0]);
            Assert.Equal("Proxy: Proxy Connection [0]", lines[1]);
            var errors = lines.IndexOf("Proxy: Errors [0]");
            Assert.Contains(lines.Take(errors), l => l.Contains(@"C:\missing\addin.exe"));
            Assert.Contains("FileNotFoundException", lines[errors + 1]);

            // An add-in that exits without announcing its pipe is a start error too, not a hang.
            var silent = new TestProxy(Environment.ProcessPath);
            // cmd prints a line and exits without announcing a pipe; the start must still finish
            // within 30 s.
            var start = silent.Start(p =>
            {
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.Arguments = "/c echo no pipe";
                return p.Start();
            });
            Assert.Same(start, await Task.WhenAny(start, Task.Delay(TimeSpan.FromSeconds(30), TestContext.Current.CancellationToken)));
            Assert.Equal("Test via COM", silent.EA_GetMenuItems(_repo, "MainMenu", ""));
        }

        [Fact]
        public async Task SuccessfulStartConnectsEverything()
        {
            // The starter below replaces the file name, so this path is not what runs.
            var proxy = new TestProxy(Environment.ProcessPath);
            proxy.EA_Connect(_repo);
            // Before any add-in is started, connecting the repository sets only RepositoryReady.
            Assert.Equal(ProxyState.RepositoryReady, proxy.State);

            // The "add-in" only announces the test's responder.
            await proxy.Start(p =>
            {
                p.StartInfo.FileName = "cmd.exe";
                // The printed line is the backend marker followed by the responder's pipe address,
                // which the proxy then connects to.
                p.StartInfo.Arguments = "/c echo " + Constants.AddinBackendResponse + _addin.Address;
                return p.Start();
            });

            var all = ProxyState.RepositoryReady | ProxyState.AddInReady | ProxyState.RepoConnected;
            Assert.Equal(all, proxy.State);
            // The add-in is told the full state and gets a repository connection whose address
            // starts with the repository pipeline prefix.
            Assert.Equal(all, Last<ProxyState>("ProxyStateUpdate"));
            Assert.StartsWith(Constants.Pipeline_Repository, Last<ConnectionInfo>("RepoConnection").Address);
        }
    }
}
