using System;
using System.Collections.Generic;

namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Types
{
    /// <summary>The state of the proxy, combined as flags; Closed is none of them.</summary>
    [Flags]
    public enum ProxyState
    {
        Closed = 0,
        RepositoryReady = 1,
        AddInReady = 2,
        RepoConnected = 4
    }

    /// <summary>Where the add-in reaches the proxy's repository, and EA's process id.</summary>
    public class ConnectionInfo
    {
        public string Address { get; set; }
        public int ToolProcessId { get; set; }
    }

    public class MenuInfo
    {
        public string Location { get; set; }
        public string MenuName { get; set; }
        public string ItemName { get; set; }
    }

    /// <summary>A menu item with the state that EA passed in.</summary>
    public class MenuStateInfo : MenuInfo
    {
        public bool IsEnabled { get; set; }
        public bool IsChecked { get; set; }
    }

    public class MenuState
    {
        public bool IsEnabled { get; set; }
        public bool IsChecked { get; set; }
    }

    /// <summary>How EA gets the menu: one string, or an array of strings.</summary>
    public enum MenuItemType
    {
        None,
        String,
        StringArray
    }

    public class MenuItems
    {
        public MenuItemType Type { get; set; }
        public List<string> Items { get; set; } = new List<string>();
    }

    public class Identifier
    {
        public string Guid { get; set; }

        public static Identifier Create(string guid)
        {
            return new Identifier { Guid = guid };
        }
    }

    public class ContextItem
    {
        public Identifier Identifier { get; set; }
        public EA.ObjectType ObjectType { get; set; }
    }

    public class OutputItem
    {
        public string TabName { get; set; }
        public string LineText { get; set; }
        public int Id { get; set; }
    }
}
