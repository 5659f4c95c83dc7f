using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.ItemContainer;

namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.Repository
{
   /// <summary>
   /// Convenience overloads over IRepository. Each one wraps plain ids, GUID strings, tab names and
   /// the collections flag into the request objects that the interface expects, then forwards the
   /// call unchanged.
   /// </summary>
   public static class RepositoryExtensions
   {

      /// <summary>Gets the TreeSelectedPackage</summary>
      /// <param name="repository">The repository/></param>
      /// <returns> the TreeSelectedPackage or null if no package is selected in the project browwser</returns>
      public static Package GetTreeSelectedPackage(this IRepository repository)
      {
         // A call with no arguments binds to this overload rather than the bool one, because C#
         // prefers the candidate that needs no omitted optional parameters. Default answer options
         // are used.
         return repository.GetTreeSelectedPackage(AnswerOptions.Default);
      }

      /// <summary>Gets the TreeSelectedPackage</summary>
      /// <param name="repository">The repository/></param>
      /// <returns> the TreeSelectedPackage or null if no package is selected in the project browwser</returns>
      public static Package GetTreeSelectedPackage(this IRepository repository, bool returnWithCollections = false)
      {
         // The flag only selects the answer options. A value of false is passed as
         // WithCollection(false), not as AnswerOptions.Default.
         return repository.GetTreeSelectedPackage(AnswerOptions.WithCollection(returnWithCollections));
      }

      /// <summary>Gets the selected object (model element) or null if none was selected in the project browwser</summary>
      /// <param name="repository">The repository/></param>
      /// <returns>the selected element, or null if the selected element in the project browser is no element</returns>
      public static EAObject GetTreeSelectedObject(this IRepository repository)
      {
         // This overload and the bool overload further down both resolve to GetTreeSelectedObject
         // with different answer options.
         return repository.GetTreeSelectedObject(AnswerOptions.Default);
      }

      /// <summary>Gets the Element by Guid</summary>
      /// <param name="repository">The repository/></param>
      /// <param name="guid">The GUID of an existing element</param>
      /// <returns> the element or null</returns>
      public static Element GetElementByGuid(this IRepository repository, string guid)
      {
         // The GUID string goes to the repository inside a Guid request item without answer
         // options.
         return repository.GetElementByGuid(new Guid(guid));
      }


      /// <summary>
      /// Shows an existing Output Tab in the EA-System-Output window or creates the Output Tab if it does not exist yet.
      /// </summary>
      /// <param name="repository">The repository/></param>
      /// <param name="tabName">Existing or new tab name</param>
      public static void EnsureOutputVisible(this IRepository repository, string tabName)
      {
         // The tab name is wrapped in an OutputTab request, and the repository call decides
         // whether to show or create the tab.
         repository.EnsureOutputVisible(OutputTab.WithName(tabName));
      }

      /// <summary>
      /// Creates a new or overwrites an existing Output Tab in the EA-System-Output window.
      /// </summary>
      /// <param name="repository">The repository/></param>
      /// <param name="tabName">Existing or new tab name</param>
      public static void CreateOutputTab(this IRepository repository, string tabName)
      {
         repository.CreateOutputTab(OutputTab.WithName(tabName));
      }

      /// <summary>
      /// Appends an additional line of output to an existing Output Tab.
      /// ATTENTION: No tab will be created, if requested tab does not exist!
      /// </summary>
      /// <param name="repository">
      /// The repository/>
      /// </param>
      /// <param name="tabName">
      /// Output Tab name
      /// </param>
      /// <param name="text">
      /// Text to be written in the Output tab
      /// </param>
      /// <param name="id">
      /// Optional element ID. When used, a double click on the output
      /// line will open the specified object.</param>
      public static void WriteOutput(
         this IRepository repository,
         string tabName,
         string text,
         int id = -1)
      {
         // The tab name, text and id travel in one OutputTab request. The default id of -1 is
         // forwarded unchanged when no element is linked.
         repository.WriteOutput(OutputTab.WithName(tabName).WithText(text).WithId(id));
      }

      /// <summary>Gets the Diagram open in the active diagram window or null if no diagram is open in the diagram window</summary>
      /// <returns> the current diagram, or null if no diagram is open in the diagram window</returns>
      public static Diagram GetCurrentDiagram(this IRepository repository, bool returnWithCollections = false)
      {
         // The returnWithCollections flag controls whether the returned diagram carries its
         // collections.
         return repository.GetCurrentDiagram(AnswerOptions.WithCollection(returnWithCollections));
      }



      /// <summary>Gets the object for the given GUID</summary>
      /// <returns> the model element specified by the GUID or Null if no such element was found</returns>
      public static EAObject GetObjFor(this IRepository repository, GuidItem item)
      {
         // The lookup is by the item's GUID. The overload below looks up by numeric id instead.
         return repository.GetObjForGuid(item);
      }

      /// <summary>Gets the object for the given ID</summary>
      public static EAObject GetObjFor(this IRepository repository, IdItem item)
      {
         return repository.GetObjForId(item);
      }

      /// <summary>Gets the Attribute by Id</summary>
      /// <param name="id">The unique ID of an existing attribute</param>
      /// <returns> the attribute with the specified ID or Null</returns>
      public static Attribute GetAttributeById(this IRepository repository, int id)
      {
         // The id is wrapped without answer options, so attribute lookups have no collections
         // flag.
         return repository.GetAttributeById(new ID(id));
      }

      /// <summary>Gets the Attribute by GUID</summary>
      /// <param name="guid">The GUID of an existing attribute</param>
      /// <returns> the attribute with the specified GUID or Null</returns>
      public static Attribute GetAttributeByGuid(this IRepository repository, string guid)
      {
         return repository.GetAttributeByGuid(new Guid(guid));
      }

      /// <summary>Gets the Connector by Id</summary>
      /// <param name="id">The unique ID of an existing connector</param>
      /// <returns> the connector with the specified ID or Null</returns>
      public static Connector GetConnectorById(this IRepository repository, int id)
      {
         return repository.GetConnectorById(new ID(id));
      }

      /// <summary>Gets the Connector by GUID</summary>
      /// <param name="guid">The GUID of an existing connector</param>
      /// <returns> the connector with the specified GUID or Null</returns>
      public static Connector GetConnectorByGuid(this IRepository repository, string guid)
      {
         return repository.GetConnectorByGuid(new Guid(guid));
      }

      /// <summary>Gets the Diagram by Id</summary>
      /// <param name="id">The unique ID of an existing diagram</param>
      /// <returns> the diagram or null no such diagram exists</returns>
      public static Diagram GetDiagramById(this IRepository repository, int id, bool returnWithCollections = false)
      {
         // The answer options travel inside the ID request item here, not as a separate argument.
         return repository.GetDiagramById(new ID(id, AnswerOptions.WithCollection(returnWithCollections)));
      }

      /// <summary>Gets the diagram by GUID</summary>
      /// <param name="guid">The GUID of an existing diagram</param>
      /// <returns> the diagram or null if no such diagram exists</returns>
      public static Diagram GetDiagramByGuid(this IRepository repository, string guid, bool returnWithCollections = false)
      {
         // The answer options are embedded in the Guid item here, the same way as for ID lookups.
         return repository.GetDiagramByGuid(new Guid(guid, AnswerOptions.WithCollection(returnWithCollections)));
      }

      /// <summary>Gets the Element by Id</summary>
      /// <param name="id">The unique ID of an existing element</param>
      /// <returns> the element with the specified ID</returns>
      public static Element GetElementById(this IRepository repository, int id, bool returnWithCollections = false)
      {
         // When returnWithCollections is true, the answer options ask for the element's
         // collections as well.
         return repository.GetElementById(new ID(id, AnswerOptions.WithCollection(returnWithCollections)));
      }

      /// <summary>Gets the Element by Guid</summary>
      /// <param name="guid">The GUID of an existing element</param>
      /// <returns> the element or Null</returns>
      public static Element GetElementByGuid(this IRepository repository, string guid, bool returnWithCollections = false)
      {
         return repository.GetElementByGuid(new Guid(guid, AnswerOptions.WithCollection(returnWithCollections)));
      }

      /// <summary>Gets the Method by Id</summary>
      /// <param name="id">The unique ID of an existing method</param>
      /// <returns> the method with the specified ID or Null</returns>
      public static Method GetMethodById(this IRepository repository, int id)
      {
         return repository.GetMethodById(new ID(id));
      }

      /// <summary>Gets the Method by GUID</summary>
      /// <param name="guid">The GUID of an existing method</param>
      /// <returns> the method with the specified GUID or Null</returns>
      public static Method GetMethodByGuid(this IRepository repository, string guid)
      {
         return repository.GetMethodByGuid(new Guid(guid));
      }

      /// <summary>Gets the Package by Id</summary>
      /// <param name="id">The unique ID of an existing package</param>
      /// <returns> the package with the specified ID , or Null</returns>
      public static Package GetPackageById(this IRepository repository, int id, bool returnWithCollections = false)
      {
         // Packages follow the same ID-plus-options pattern as diagrams and elements.
         return repository.GetPackageById(new ID(id, AnswerOptions.WithCollection(returnWithCollections)));
      }

      /// <summary>Gets the Package by Guid</summary>
      /// <param name="guid">The GUID of an existing Package</param>
      /// <returns> the element or Null</returns>
      public static Package GetPackageByGuid(this IRepository repository, string guid, bool returnWithCollections = false)
      {
         // The GUID string and answer options are passed together in one Guid item.
         return repository.GetPackageByGuid(new Guid(guid, AnswerOptions.WithCollection(returnWithCollections)));
      }

      /// <summary>Gets the selected object (model element) or null if none was selected in the project browwser</summary>
      public static EAObject GetTreeSelectedObject(this IRepository repository, bool returnWithCollections = false)
      {
         // Same as the parameterless overload above, except that the answer options come from the
         // flag.
         return repository.GetTreeSelectedObject(AnswerOptions.WithCollection(returnWithCollections));
      }

      /// <summary>Gets the  GetContextItem object</summary>
      public static EAObject GetContextItem(this IRepository repository, bool returnWithCollections = false)
      {
         // The context item is returned as an EAObject, with answer options chosen by the flag.
         return repository.GetContextItem(AnswerOptions.WithCollection(returnWithCollections));
      }

      /// <summary>Opens a diagram in the diagram view</summary>
      /// <param name="id">The unique ID of the diagram you want to open</param>
      public static void OpenDiagram(this IRepository repository, int id)
      {
         // Opening, closing, reloading and saving take a bare ID without answer options.
         repository.OpenDiagram(new ID(id));
      }

      /// <summary>Checks for unsaved diagrams</summary>
      public static bool AnyUnsavedDiagram(this IRepository repository)
      {
         // Forwards to the interface's parameterless member of the same name, since instance
         // members win over extensions.
         return repository.AnyUnsavedDiagram();
      }

      /// <summary>Closes a diagram in the diagram view</summary>
      /// <param name="id">The unique ID of the diagram</param>
      public static void CloseDiagram(this IRepository repository, int id)
      {
         repository.CloseDiagram(new ID(id));
      }

      /// <summary>Reloads a diagram</summary>
      /// <param name="id">The unique ID of the diagram you want to reload</param>
      public static void ReloadDiagram(this IRepository repository, int id)
      {
         repository.ReloadDiagram(new ID(id));
      }

      /// <summary>Saves a diagram</summary>
      /// <param name="id">The unique ID of the diagram you want to save</param>
      public static void SaveDiagram(this IRepository repository, int id)
      {
         repository.SaveDiagram(new ID(id));
      }

      /// <summary>Reloads a package</summary>
      /// <param name="id">The unique ID of the package you want to reload</param>
      public static void ReloadPackage(this IRepository repository, int id)
      {
         repository.ReloadPackage(new ID(id));
      }

      /// <summary>Allows you to show the EA model object corresponding to the given IIdentifiableItem in the Project Browser,
      /// with focus in its default view.</summary>
      /// <param name="item">The object to show (for example an Attribute, Element, Method, Connector, PackageItem).</param>
      public static void ShowInProjectView(this IRepository repository, IIdentifiableObj item)
      {
         // The item is converted to a GUID item, so the project view is located by GUID whatever
         // kind of object is passed.
         repository.ShowInProjectView(item.ToGuidItem());
      }

      /// <summary>
      /// Clears the specified Output Tab in the EA-SystemOutput window.
      /// </summary>
      public static void ClearOutput(this IRepository repository, string name)
      {
         // Only the tab name is sent. The tab is addressed by name through an OutputTab request.
         repository.ClearOutput(OutputTab.WithName(name));
      }
   }
}
