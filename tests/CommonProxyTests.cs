/*
 * Runs AddinProxy against a live AddinHost process and checks what EA would see: a loading caption
 * first, then the add-in's own menu served over the pipes, and a fresh add-in process after the
 * running one is killed. Each test gets its own model and proxy, and Dispose waits for the add-in
 * menu before it disconnects.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using LemonTree.Connect.Common.Proxy;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;
using Xunit;

namespace Tests
{
    /// <summary>The start class end to end, with the stand-in add-in process.</summary>
    public class CommonProxyTests : IDisposable
    {
        private readonly TestModel _m = new TestModel();
        private readonly AddinProxy _proxy = new AddinProxy();

        /// <summary>
        /// Waits first so EA_Disconnect always meets a started add-in, also after
        /// TechnologiesComeFromTheEmbeddedMdg, which never waits itself.
        /// </summary>
        public void Dispose()
        {
            WaitForAddinMenu();
            _proxy.EA_Disconnect();
        }

        private object TopMenu() => _proxy.EA_GetMenuItems(_m.Repository, "MainMenu", "");

        /// <summary>
        /// Polls every 200 ms for up to 120 s, then checks once more so a timeout fails the test
        /// instead of passing silently.
        /// </summary>
        private void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(120))
                Thread.Sleep(200);
            Assert.True(condition());
        }

        private void WaitForAddinMenu() => WaitUntil(() => "-&Addin Host".Equals(TopMenu()));

        [Fact]
        public void LoadsThenServesTheAddinsMenuAcrossBothPipes()
        {
            // Asked before the add-in has started, the proxy answers this placeholder caption.
            Assert.Equal("Addin Host - loading...", TopMenu());
            WaitForAddinMenu();
            Assert.Equal(new[] { "List Elements", "Clear Output" }, _proxy.EA_GetMenuItems(_m.Repository, "MainMenu", "-&Addin Host"));

            _m.Repository.ShowInProjectView(_m.Package);
            var lines = TestModel.Output(() => _proxy.EA_MenuClick(_m.Repository, "MainMenu", "-&Addin Host", "List Elements"));
            Assert.Equal(new[] { "Addin Host: (tab shown)", "Addin Host: A [-1]", "Addin Host: B [-1]" }, lines);
        }

        [Fact]
        public void TechnologiesComeFromTheEmbeddedMdg()
        {
            var mdg = (string)_proxy.EA_OnInitializeTechnologies(_m.Repository);
            Assert.StartsWith("<?xml", mdg);
            Assert.Contains("<MDG.Technology", mdg);
            Assert.Contains("<Documentation", mdg);
        }

        [Fact]
        public void KilledAddinIsStartedAgain()
        {
            WaitForAddinMenu();
            // Every AddinHost process is killed, and its id is kept so the last check can prove
            // that a new process took over.
            var killed = Process.GetProcessesByName("AddinHost").Select(p => p.Id).ToList();
            killed.ForEach(id => Process.GetProcessById(id).Kill());

            // The next event finds the pipe gone: the proxy drops its state and starts a new add-in.
            TopMenu();
            var ready = ProxyState.RepositoryReady | ProxyState.AddInReady | ProxyState.RepoConnected;
            WaitUntil(() => _proxy.State == ready);
            Assert.Equal("-&Addin Host", TopMenu());
            Assert.Contains(Process.GetProcessesByName("AddinHost"), p => !killed.Contains(p.Id));
        }
    }
}
