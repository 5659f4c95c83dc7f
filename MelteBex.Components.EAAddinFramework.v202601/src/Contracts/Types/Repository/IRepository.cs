using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.ItemContainer;

namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.Repository
{
    /// <summary>
    /// EA's repository as the add-in reaches it through the proxy. RepositoryExtensions adds the
    /// overloads that take plain ids, GUID strings and tab names.
    /// </summary>
    public interface IRepository
    {
        Package GetTreeSelectedPackage(AnswerOptions options);
        EAObject GetTreeSelectedObject(AnswerOptions options);
        EAObject GetContextItem(AnswerOptions options);
        Diagram GetCurrentDiagram(AnswerOptions options);

        Element GetElementById(ID id);
        Package GetPackageById(ID id);
        Diagram GetDiagramById(ID id);
        Attribute GetAttributeById(ID id);
        Method GetMethodById(ID id);
        Connector GetConnectorById(ID id);

        Element GetElementByGuid(Guid guid);
        Package GetPackageByGuid(Guid guid);
        Diagram GetDiagramByGuid(Guid guid);
        Attribute GetAttributeByGuid(Guid guid);
        Method GetMethodByGuid(Guid guid);
        Connector GetConnectorByGuid(Guid guid);

        EAObject GetObjForGuid(GuidItem item);
        EAObject GetObjForId(IdItem item);

        void OpenDiagram(ID id);
        void CloseDiagram(ID id);
        void ReloadDiagram(ID id);
        void SaveDiagram(ID id);
        void ReloadPackage(ID id);
        bool AnyUnsavedDiagram();
        void ShowInProjectView(GuidItem item);

        void CreateOutputTab(OutputTab tab);
        void EnsureOutputVisible(OutputTab tab);
        void WriteOutput(OutputTab tab);
        void ClearOutput(OutputTab tab);

        /// <summary>Writes the item's fields (and sub items) into EA; true when EA saved it.</summary>
        bool Update(ObjUpdate update);

        /// <summary>Sets one string property; true when EA saved it.</summary>
        bool UpdateProperty(PropertyUpdate update);

        /// <summary>Adds a child and answers it, empty when nothing was added.</summary>
        GuidItem Add(Add add);

        /// <summary>Adds a connector and answers it, empty when nothing was added.</summary>
        GuidItem AddConnector(AddConnector add);
    }
}
