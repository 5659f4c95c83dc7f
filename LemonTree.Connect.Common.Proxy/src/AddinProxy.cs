using System.Runtime.InteropServices;

namespace LemonTree.Connect.Common.Proxy
{
    /// <summary>
    /// The class that EA creates through COM. It starts the add-in process that lies in the Addin
    /// folder next to this assembly.
    /// </summary>
    [ComVisible(true)]
    [Guid("0E3A4C59-6C1B-4E0F-8F7A-2D5B9A41C7E3")]
    [ProgId("EAAddinFramework.AddinProxy")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AddinProxy : ProxyBase
    {
        public AddinProxy() : base(@"Addin\AddinHost.exe", "Addin Host")
        {
        }
    }
}
