/*
 * Holds an EA package as it travels between processes: its parent id, the element that stands for
 * it as a GuidItem, and child lists that stay null unless set.
 */
using System.Collections.Generic;

namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.Repository
{
    public class Package : IdentifiableObj
    {
        public int ParentID { get; set; }
        public GuidItem Element { get; set; }
        public bool IsModel { get; set; }
        public string UTCCreated { get; set; }
        public string UTCModified { get; set; }
        public List<GuidItem> Elements { get; set; }
        public List<GuidItem> Packages { get; set; }
        public List<GuidItem> Diagrams { get; set; }
    }
}
