// Stand-in for the add-in process that the proxy starts: a program this repository does not hold.
// It serves EA's forwarded events on a pipe, announces that pipe on standard output, and reaches
// EA's repository through the proxy's pipe. Its menu: one top entry with two items.
using System;
using System.Linq;
using System.Threading;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Pipe;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.Repository;
using MelteBex.Components.Messaging.v202601;
using MelteBex.Components.Messaging.v202601.Contracts;
using MelteBex.Components.Messaging.v202601.Contracts.Pipe;

namespace AddinHost
{
    public static class Program
    {
        private const string TopMenu = "-&Addin Host";
        private const string ListElements = "List Elements";
        private const string ClearOutput = "Clear Output";
        private const string TabName = "Addin Host";

        private static readonly ManualResetEventSlim Disconnected = new ManualResetEventSlim();
        private static IRepository _repository;

        public static void Main()
        {
            using (var responder = new MessageResponder(Constants.Pipeline_EAEvent))
            {
                responder.HandleRequest += (sender, e) => e.Response = Answer(e.Request);
                Console.WriteLine(Constants.AddinBackendResponse + responder.Address);
                Disconnected.Wait();
            }
        }

        private static Message Answer(Message request)
        {
            Console.WriteLine($"{request.Target} {request.Value}");
            switch (request.Target)
            {
                case nameof(EAEventSender.RepoConnection):
                    return request.HandleRequestWith<ConnectionInfo>(Connect);
                case nameof(EAEventSender.EA_Connect):
                    return request.HandleRequestWith(() => "Addin Host connected");
                case nameof(EAEventSender.EA_GetMenuItems):
                    return request.HandleRequestWith<MenuInfo, MenuItems>(GetMenuItems);
                case nameof(EAEventSender.EA_GetMenuState):
                    return request.HandleRequestWith<MenuStateInfo, MenuState>(GetMenuState);
                case nameof(EAEventSender.EA_MenuClick):
                    return request.HandleRequestWith<MenuInfo>(MenuClick);
                case nameof(EAEventSender.EA_Disconnect):
                    return request.HandleRequestWith(Disconnected.Set);
                default:
                    return request.RespondEmpty();
            }
        }

        /// <summary>Builds the repository client, and ends this process once EA's has ended.</summary>
        private static void Connect(ConnectionInfo info)
        {
            _repository = new RepositoryRequester(new MessageRequester(info.Address));
            new Thread(() =>
            {
                while (!info.ToolProcessId.IsProcessDead())
                    Thread.Sleep(500);
                Disconnected.Set();
            }) { IsBackground = true }.Start();
        }

        private static MenuItems GetMenuItems(MenuInfo menu)
        {
            if (string.IsNullOrEmpty(menu.MenuName))
                return new MenuItems { Type = MenuItemType.String, Items = { TopMenu } };
            if (menu.MenuName == TopMenu)
                return new MenuItems { Type = MenuItemType.StringArray, Items = { ListElements, ClearOutput } };
            return null;
        }

        /// <summary>Listing the elements needs a selected package.</summary>
        private static MenuState GetMenuState(MenuStateInfo item)
        {
            var enabled = item.ItemName != ListElements || !string.IsNullOrEmpty(_repository?.GetTreeSelectedPackage().Guid);
            return new MenuState { IsEnabled = enabled, IsChecked = item.IsChecked };
        }

        private static void MenuClick(MenuInfo item)
        {
            if (item.ItemName == ClearOutput)
            {
                _repository.ClearOutput(TabName);
                return;
            }
            if (item.ItemName != ListElements)
                return;

            var package = _repository.GetTreeSelectedPackage(true);
            _repository.EnsureOutputVisible(TabName);
            foreach (var element in package.Elements ?? Enumerable.Empty<GuidItem>())
            {
                _repository.WriteOutput(TabName, _repository.GetElementByGuid(element.Guid).Name);
            }
        }
    }
}
