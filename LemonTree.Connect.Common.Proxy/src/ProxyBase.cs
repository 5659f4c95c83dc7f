/*
 * Gives Enterprise Architect a placeholder menu while the base add-in starts in the background,
 * then hands menu requests to the base once startup ends. The constructor starts base startup
 * through a task monitor, and both its success and error callbacks clear the loading flag.
 * Technology initialization returns MDG XML read from an embedded resource.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using EA;
using MelteBex.Components.EAAddinFramework.v202601.Proxy;
using MelteBex.Components.MessagingFramework.v202601.Contracts;
using Sharpnado.Tasks;

namespace LemonTree.Connect.Common.Proxy
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class ProxyBase : EAProxyBase
    {
        private string _addinDisplayName;
        /// <summary>
        /// Set in the constructor and cleared by either callback; while true, menu requests get
        /// only a loading label.
        /// </summary>
        private bool _isLoading;

        public ProxyBase(string addinFullPath, string addinDisplayName) : base(addinFullPath, addinDisplayName)
        {
            _isLoading = true;
            _addinDisplayName = addinDisplayName;
            TaskMonitor.Create(
                base.StartAddinAsync(),
                AddinLoaded,
                AddinStartupError);
        }

        public override object EA_GetMenuItems(Repository repository, string location, string menuName)
        {
            if (_isLoading)
            {
                // Shows one placeholder label instead of the base items until startup completes or
                // fails.
                return $"{_addinDisplayName} - loading...";
            }
            return base.EA_GetMenuItems(repository, location, menuName);
        }
        
        public void AddinLoaded(ITaskMonitor taskMonitor)
        {
            FileLogger.AddLogEntry("Addin loaded."); 
            LogStartupInfo($"Addin loaded.");
            _isLoading = false;
        }

        public void AddinStartupError(ITaskMonitor taskMonitor)
        {
            // Cleared even on failure, so later menu requests fall through to the base menu.
            _isLoading = false;
            LogStartupError(taskMonitor.Exception);
        }

        public override object EA_OnInitializeTechnologies(Repository repository)
        {
            base.EA_OnInitializeTechnologies(repository);
            return this.GetMdgTextFromResource();
        }

        private string GetMdgTextFromResource()
        {
            var assembly = typeof(ProxyBase).Assembly;
            // Built from the assembly name, so renaming the assembly or the resource breaks this
            // lookup.
            var name = assembly.GetName().Name + ".LemontreeMDG.xml";

            Stream stream = assembly.GetManifestResourceStream(name);

            if (stream == null)
            {
                LogStartupInfo("LemontreeMDG resource not found - id: " + name);
                // A missing resource yields no MDG text.
                return string.Empty;
            }

            using (var streamReader = new StreamReader(stream))
            {
                return streamReader.ReadToEnd();
            }
        }
    }
}
